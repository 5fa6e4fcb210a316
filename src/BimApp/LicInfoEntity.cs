/*
 * Locates a licence for the CLIENT_ID and PRODUCT_NAME pair by trying files in a fixed order. It
 * checks the shared cache file named after LicKeyCode, then any other .bdipdll file in the cache
 * folder, then a file with that name beside the executing assembly, and last a fixed dll name
 * beside it. FindActiveLicenceSession returns a LicenseSession and FindActiveLicenseInfo returns a
 * LicenseInfo. Both stop at the first valid or activated result and copy a licence found beside
 * the assembly into the shared cache, where the next search tries it first. DeployLicenseFile
 * writes new licence bytes to that same cache path.
 */
using Bimangle.Libs.License.Types;
using RenreVia.Utility;
using Bimangle.ForgeEngine.Dwg;
using System;
using System.IO;
using System.Reflection;

namespace RenreVia.BimApp
{
    public class LicInfoEntity
    {
        /// <summary>
        /// Used both to name licence files and to match them during the cache scan. The scan
        /// lowercases paths before comparing, so this suffix has to stay lowercase.
        /// </summary>
        public const string EXT = ".bdipdll";

        public string LicKeyCode { get; set; }

        public string CLIENT_ID { get; set; }
        public string PRODUCT_NAME { get; set; }

        /// <summary>
        /// Reading this property creates the cache directory as a side effect, so a later write to
        /// the path does not fail on a missing folder.
        /// </summary>
        public string V3NewShareLicPathName
        {
            get
            {
                var cacheFilePath = DriverUtil.PragramData_RenreVia_Cache;
                FileAccessHelper.CreateDirectory(cacheFilePath);
                return Path.Combine(cacheFilePath, LicKeyCode + EXT);

            }
        }

        public string V2NewLocalLicPathName
        {
            get
            {
                string execLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return Path.Combine(execLocation, LicKeyCode + EXT);
            }
        }

        /// <summary>
        /// Unlike the other two paths, this file name does not depend on LicKeyCode.
        /// </summary>
        public string V1OldLocalLicPathName
        {
            get
            {
                string execLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return Path.Combine(execLocation, "RenreVia.BimEngine.dll");
            }
        }

        public LicenseSession FindActiveLicenceSession()
        {
            LicenseSession session = null;
            string key = null;

            if (System.IO.File.Exists(V3NewShareLicPathName))
            {
                key = LicenseSession.LoadLicenseKeyFromFile(V3NewShareLicPathName);
                session = new LicenseSession(CLIENT_ID, PRODUCT_NAME, key);
                if (session.IsValid)
                {
                    return session;
                }
            }

            // The folder scan also reaches the shared file checked above, so an invalid shared
            // file is loaded a second time here.
            var tempfilesList = FileAccessHelper.FindSubFiles(DriverUtil.PragramData_RenreVia_Cache);
            if (tempfilesList != null)
            {
                foreach (var fp in tempfilesList)
                {
                    if (fp.FullName.ToLower().EndsWith(EXT))
                    {
                        key = LicenseSession.LoadLicenseKeyFromFile(fp.FullName);
                        session = new LicenseSession(CLIENT_ID, PRODUCT_NAME, key);
                        if (session.IsValid)
                        {
                            return session;
                        }
                    }
                }
            }
           

            if (System.IO.File.Exists(V2NewLocalLicPathName))
            {
                key = LicenseSession.LoadLicenseKeyFromFile(V2NewLocalLicPathName);
                session = new LicenseSession(CLIENT_ID, PRODUCT_NAME, key);
                if (session.IsValid)
                {
                    // Copies the licence into the shared cache so the first check finds it on
                    // later searches.
                    FileAccessHelper.CopyFile(V2NewLocalLicPathName, V3NewShareLicPathName);
                    return session;
                }

            }

            if (System.IO.File.Exists(V1OldLocalLicPathName))
            {
                key = LicenseSession.LoadLicenseKeyFromFile(V1OldLocalLicPathName);
                session = new LicenseSession(CLIENT_ID, PRODUCT_NAME, key);
                if (session.IsValid)
                {
                    FileAccessHelper.CopyFile(V1OldLocalLicPathName, V3NewShareLicPathName);
                    return session;
                }
            }

            // session is null only when no candidate file existed. If some file was tried and
            // found invalid, that last invalid session is returned rather than one with a null
            // key.
            if (session == null)
                session = new LicenseSession(CLIENT_ID, PRODUCT_NAME, null);

            return session;
        }

        /// <summary>
        /// Follows the same order as FindActiveLicenceSession but goes through the catching loader
        /// below, so a file that cannot be read or parsed gives null and the search carries on. It
        /// also writes page logs along the way.
        /// </summary>
        public LicenseInfo FindActiveLicenseInfo()
        {
            LicenseInfo session = null;

            if (System.IO.File.Exists(V3NewShareLicPathName))
            {
                LogService.PageLog("进入V3====" + V3NewShareLicPathName);
                session = LoadLicenseKeyFromFile(V3NewShareLicPathName);
                string tempStr = JsonHelper.ConvertToJson(session);
                LogService.PageLog("V3Str licenseInfo=== " + tempStr);
                if (session != null && session.IsActivated)
                {
                    return session;
                }
            }

            var tempfilesList = FileAccessHelper.FindSubFiles(DriverUtil.PragramData_RenreVia_Cache);
            if (tempfilesList != null)
            {
                foreach (var fp in tempfilesList)
                {
                    if (fp.FullName.ToLower().EndsWith(EXT))
                    {
                        session = LoadLicenseKeyFromFile(fp.FullName);
                        if (session != null && session.IsActivated)
                        {
                            return session;
                        }
                    }
                }
            }

            if (System.IO.File.Exists(V2NewLocalLicPathName))
            {
                LogService.PageLog("进入V2====" + V2NewLocalLicPathName);
                session = LoadLicenseKeyFromFile(V2NewLocalLicPathName);
                string tempStr = JsonHelper.ConvertToJson(session);
                LogService.PageLog("V2Str licenseInfo=== " + tempStr);
                if (session != null && session.IsActivated)
                {
                    FileAccessHelper.CopyFile(V2NewLocalLicPathName, V3NewShareLicPathName);
                    return session;
                }

            }

            if (System.IO.File.Exists(V1OldLocalLicPathName))
            {
                LogService.PageLog("进入V1====" + V1OldLocalLicPathName);
                session = LoadLicenseKeyFromFile(V1OldLocalLicPathName);
                string tempStr = JsonHelper.ConvertToJson(session);
                LogService.PageLog("V1Str licenseInfo=== " + tempStr);
                if (session != null && session.IsActivated)
                {
                    FileAccessHelper.CopyFile(V1OldLocalLicPathName, V3NewShareLicPathName);
                    return session;
                }
            }

            // Reached with null when no file existed or the last file tried failed to load. A
            // loaded but inactive result from the last file is returned as it is.
            if (session == null)
            {
                session = LicenseSession.GetLicenseInfo(CLIENT_ID, PRODUCT_NAME, null);
            }
            LogService.PageLog("最后icenseInfo====" + session);
            return session;
        }

        /// <summary>
        /// With findActive, the result of the licence search; otherwise the info of licenseKey.
        /// </summary>
        public LicenseInfo GetLicenseInfo(bool findActive, string licenseKey)
        {
            return findActive ? FindActiveLicenseInfo() : LicenseSession.GetLicenseInfo(CLIENT_ID, PRODUCT_NAME, licenseKey);
        }

        /// <summary>
        /// Writes the licence file to the shared cache path; true when written.
        /// </summary>
        public bool DeployLicenseFile(byte[] bytes)
        {
            // An existing file at the cache path is overwritten. A failure, such as null bytes or
            // a denied write, is logged and reported as false.
            try
            {
                File.WriteAllBytes(V3NewShareLicPathName, bytes);
                return true;
            }
            catch (Exception ex)
            {
                LogService.PageLog("授权文件部署失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns null instead of throwing, so the search methods can treat an unreadable or bad
        /// file as simply not matching.
        /// </summary>
        public LicenseInfo LoadLicenseKeyFromFile(string file)
        {
            try
            {
                var licenseKey = LicenseSession.LoadLicenseKeyFromFile(file);
                var session = LicenseSession.GetLicenseInfo(CLIENT_ID, PRODUCT_NAME, licenseKey);

                return session;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
