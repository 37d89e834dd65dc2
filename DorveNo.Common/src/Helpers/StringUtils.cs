using System;
using System.IO;

namespace DorveNo.Common.Helpers
{
    public static class StringUtils
    {
        /// <summary>
        /// A new unique name keeping the media file's extension.
        /// </summary>
        public static string GetUniqueAssistanceMediaName(string filePath)
        {
            return Guid.NewGuid().ToString("N") + Path.GetExtension(filePath);
        }

        /// <summary>
        /// The host prefix of an environment marker: "_p_" (production) has none, "_x_" gives "x.".
        /// </summary>
        public static string GetRealMulesoftEnv(string env)
        {
            if (string.IsNullOrEmpty(env) || env == "_p_")
                return string.Empty;
            return env.Trim('_') + ".";
        }
    }
}
