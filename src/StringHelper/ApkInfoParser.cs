// Reads an APK's name, package and version from its binary AndroidManifest.xml and resources.arsc.
using System;

namespace mdaTool.StringHelper
{
    public class ApkInfoParser
    {
        public string ApplicationName { get; private set; }
        public string PackageName { get; private set; }
        public string VersionName { get; private set; }
        public string VersionCode { get; private set; }

        public bool CreateParser(string apkPath)
        {
            throw new NotImplementedException("issue 6");
        }
    }
}
