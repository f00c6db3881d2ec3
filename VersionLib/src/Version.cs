/*
 * Exposes a fixed version number, built anew on each read.
 */
using System;

namespace VersionLib
{
    public class Version
    {

        /// <summary>
        /// Fully qualified, since the enclosing class is also named Version.
        /// </summary>
        static public System.Version GetVersion
        {
            get { return new System.Version(0, 2, 1, 0); }
        }

    }
}
