using System;
using System.Text;

namespace AppScan.Utilities
{
    /// <summary>
    /// A safe way to create instances of Uri.
    /// </summary>
    public class UriFactory
    {
        /// <summary>
        /// This method is safer version than the default constructor.
        /// In case the uri string is a file:// path, it will be translated to a generic file uri
        /// by removing the port, if any.
        /// In case the given uri (string) is invalid, it will use a fallback uri instead of
        /// throwing an exception.
        /// </summary>
        /// <notes>
        /// No need to suppress dataflow warnings as the anomalies are handled in the try-catch-finally statement.
        /// </notes>
        public static Uri createUri(string uriStr)
        {
            // first try, create a simple Uri instance without need to remap
            try
            {
                // First attempt uses the string as given. Any parse failure falls through to the
                // rewrites below instead of reaching the caller.
                return new Uri(uriStr);
            }
            catch (Exception)
            {
                // nop
            }


            // second try: dirty map; in case it's a file path with a UNC port
            try
            {
                if (uriStr.ToLower().StartsWith(Uri.UriSchemeFile.ToLower() + "://"))
                {
                    int portIdx = uriStr.IndexOf(':', Uri.UriSchemeFile.Length + "://".Length);
                    int pathIdx = -1;
                    if (portIdx > 0)
                    {
                        // With no slash after the host, the port runs to the end of the string.
                        pathIdx = uriStr.IndexOf('/', Uri.UriSchemeFile.Length + "://".Length);
                        if (pathIdx == -1)
                            pathIdx = uriStr.Length;
                    }

                    // The port is only cut when a path start follows the port colon. Otherwise the
                    // string is left for the next try.
                    if (pathIdx > 0 && pathIdx > portIdx)
                    {
                        string newUri = uriStr.Substring(0, portIdx) + uriStr.Substring(pathIdx);
                        return new Uri(newUri);
                    }
                }
            }
            catch (Exception)
            {
                // nop
            }


            // third try:
            // remove multiple port numbers (like http://host:8080:8080/login.jsp)
            //  replace with --> http://host_8080:8080/login.jsp
            try
            {
                StringBuilder bldr = new StringBuilder(uriStr);

                int iProtocolColon = uriStr.IndexOf("://");
                if (iProtocolColon != -1)
                {
                    iProtocolColon += 3;
                    int iFirstSlash = uriStr.IndexOf("/", iProtocolColon);
                    if (iFirstSlash == -1)
                        iFirstSlash = bldr.Length - 1;

                    StringBuilder firstPartOfUri = new StringBuilder(uriStr.Substring(0, iFirstSlash));
                    // Colons before this last one in the authority are treated as repeated ports.
                    // The last one stays as the real port separator.
                    int iLastColonInUri = firstPartOfUri.ToString().LastIndexOf(":");
                    // replace all ports;  start searching after the fake protocol colon ; 
                    // must exclude the last colon
                    for (int i = iProtocolColon; i < iLastColonInUri; i++)
                    {
                        if (bldr[i] == ':')
                        {
                            bldr[i] = '_';
                        }
                    }
                }

                // This is also reached when nothing was rewritten, in which case the same string
                // is parsed again.
                return new Uri(bldr.ToString());
            }
            catch (Exception)
            {
                // nop
            }


            // fourth try:
            // in the worst case scenario, we can create a Uri object that simply
            // carries the full URL as its query.
            // So instead of a Uri of "http://host:80:80/foo", we'll just have a
            // Uri of "http://x-invalid-url/?http://host:80:80/foo"
            try
            {
                // The original text is kept as the query so it can still be read back from the
                // Uri.
                return new Uri("http://x-invalid-url/?" + uriStr);
            }
            catch (Exception)
            {
                // nop
            }


            // fifth try, give up and use a Uri that "has nothing to do" with the actual test target
            try
            {
                // A fixed address that parses, used when even the query form is rejected.
                return new Uri("http://x-invalid-url/");
            }
            catch (Exception)
            {
                // nop
            }


            // sixth try, give up and return null
            return null;
        }

        /// <summary>
        /// Appends the path to the authority with a slash as necessary.
        /// This method prevents the path from taking the ending of the authority.
        /// In other words, this procudes: createUri( "http://x.com", "foo" ) --> "http://x.com/foo
        /// instead of: --> "http://x.comfoo"
        /// </summary>
        public static Uri createUri(string authority, string path)
        {
            string optSlash = "";
            if (!authority.EndsWith("/") && !path.StartsWith("/"))
                optSlash = "/";

            // Goes through the tolerant overload, so a bad combination still yields a fallback Uri
            // rather than an exception.
            return createUri(authority + optSlash + path);
        }
    }
}
