/*
 * Reads, adds and removes HTTP URL reservations through the native Httpapi.dll configuration
 * functions. Each operation first calls HttpInitialaze, which allocates an 8 KB unmanaged buffer
 * for the instance and initializes the HTTP API once per process, guarded by a static lock and
 * flag. Queries run as a lazy iterator that asks for one reservation at a time into that buffer
 * and marshals it back as a Set struct. Add and Remove replace the host part of a URL with the +
 * wildcard before sending it. Dispose, which the finalizer also calls, frees the buffer and
 * terminates the API.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Solmevel.HttpConfiguration
{
    public class Urlacl : IDisposable
    {
        /// <summary>
        /// Shared by all instances. It is set once HttpInitialize succeeds and cleared by the
        /// Dispose of any instance.
        /// </summary>
        private static bool IsHttpInitialized = false;
        private static object LockObject = new object();
        private const int MAX_BUFFER_SIZE_8KB = 8 * 1024;
        /// <summary>
        /// This query result ends enumeration without an error. Any other non-zero result except
        /// NOT_FOUND is thrown.
        /// </summary>
        private const int NO_MORE_ITEMS = 259;
        /// <summary>
        /// The query treats this result as an empty result, and Remove treats it as success by
        /// comparing against the literal 2.
        /// </summary>
        private const int NOT_FOUND = 2;

        /// <summary>
        /// Per-instance unmanaged buffer of MAX_BUFFER_SIZE_8KB bytes that receives each queried
        /// record. It stays zero until HttpInitialaze allocates it.
        /// </summary>
        private IntPtr prvOutput;

        [DllImport("Httpapi.dll", SetLastError = true)]
        private static extern int HttpInitialize([MarshalAs(UnmanagedType.Struct)]HttpVersion version, HttpInitOption httpInit, IntPtr reserved);

        [DllImport("Httpapi.dll", SetLastError = true)]
        private static extern int HttpTerminate(HttpInitOption httpInit, IntPtr reserved);

        [DllImport("Httpapi.dll", SetLastError = true)]
        private static extern int HttpQueryServiceConfiguration
          (IntPtr ServiceHandle, ConfigurationID configurationID, [MarshalAs(UnmanagedType.Struct)]ref Query query, int quaryLength, IntPtr exist, int existLength, out int returnLength, IntPtr reserved);

        [DllImport("Httpapi.dll", SetLastError = true)]
        private static extern int HttpSetServiceConfiguration
         (IntPtr ServiceHandle, ConfigurationID configurationID, [MarshalAs(UnmanagedType.Struct)]ref Set Add, int registertLength, IntPtr reserved);

        [DllImport("Httpapi.dll", SetLastError = true)]
        private static extern int HttpDeleteServiceConfiguration
         (IntPtr ServiceHandle, ConfigurationID configurationID, [MarshalAs(UnmanagedType.Struct)]ref Set Remove, int existLength, IntPtr reserved);

        /// <summary>
        /// Allocates the buffer and initializes the API eagerly. The result is ignored here because
        /// every operation calls HttpInitialaze again.
        /// </summary>
        public Urlacl()
        {
            prvOutput = IntPtr.Zero;
            HttpInitialaze();
        }

        public IEnumerable<string> GetRegisteredUrls()
        {
            return GetRegisteredUrls(null, null);
        }

        public IEnumerable<string> GetRegisteredUrls(ushort port)
        {
            var regex = new Regex(string.Format(@"https{{0,1}}:\/\/[\+\*]{{1}}\s*:\s*{0}\s*\/.*", port));
            return GetRegisteredUrls(null, regex);
        }

        public IEnumerable<string> GetRegisteredUrls(string exactUrl)
        {
            return GetRegisteredUrls(exactUrl, null);
        }

        public IEnumerable<string> GetRegisteredUrls(Regex urlFilter)
        {
            return GetRegisteredUrls(null, urlFilter);
        }

        public bool Add(string url)
        {
            if (HttpInitialaze())
            {
                var regex = new Regex(@"(?<protocol>https{0,1}):\/\/.*:(?<port>\d+)\s*\/(?<suburl>.*)");
                var match = regex.Match(url);
                var cleanedUrl = match.Groups["protocol"].Value + "://+:" + match.Groups["port"].Value + "/" + match.Groups["suburl"].Value;

                var Setter = new Set();
                Setter.Key.UrlPrefix = cleanedUrl;
                Setter.Param.StringSecurityDescriptor = "D:(A;;GX;;;WD)"; //Everyone
                // Marshal.SizeOf reports the unmanaged size of Set, which is the input length the
                // native call receives.
                int Result = HttpSetServiceConfiguration(IntPtr.Zero, ConfigurationID.UrlAclInfo, ref Setter, Marshal.SizeOf(Setter), IntPtr.Zero);
                if (Result == 0)
                {
                    return true;
                }
                else
                {
                    throw new InvalidOperationException(string.Format("Add Urlacl Url error code : {0}", Result));
                }
            }
            // Reached only when the HTTP API could not be initialized, because any non-zero native
            // result above is thrown instead.
            return false;
        }

        public bool Remove(string url)
        {
            if (HttpInitialaze())
            {
                var regex = new Regex(@"(?<protocol>https{0,1}):\/\/.*:(?<port>\d+)\s*\/(?<suburl>.*)");
                var match = regex.Match(url);
                var cleanedUrl = match.Groups["protocol"].Value + "://+:" + match.Groups["port"].Value + "/" + match.Groups["suburl"].Value;

                var Setter = new Set();
                Setter.Key.UrlPrefix = cleanedUrl;
                Setter.Param.StringSecurityDescriptor = "D:(A;;GX;;;WD)"; //Everyone
                int Result = HttpDeleteServiceConfiguration(IntPtr.Zero, ConfigurationID.UrlAclInfo, ref Setter, Marshal.SizeOf(Setter), IntPtr.Zero);
                // Result 2, the NOT_FOUND value, also counts as success, so removing a reservation
                // that does not exist returns true.
                if (Result == 0 || Result == 2)
                {
                    return true;
                }
                else
                {
                    throw new InvalidOperationException(string.Format("Remove Urlacl Url error code : {0}", Result));
                }
            }
            return false;
        }

        /// <summary>
        /// Iterator shared by the public overloads, which pass at most one of exactUrl and
        /// urlFilter. With exactUrl it asks once for that prefix; otherwise it walks the
        /// reservations by index through QueryType.Next. Because the method is lazy,
        /// initialization, native calls and thrown errors all happen while the caller enumerates,
        /// not when the method is called.
        /// </summary>
        private IEnumerable<string> GetRegisteredUrls(string exactUrl, Regex urlFilter)
        {
            Query query = new Query();

            int Index = 0;
            int dataSize = 0;
            int result = 0;
            do
            {
                if (!string.IsNullOrEmpty(exactUrl))
                {
                    query.Key.UrlPrefix = exactUrl;
                    query.Type = QueryType.Exact;
                    query.Token = 0;
                }
                else
                {
                    query.Type = QueryType.Next;
                    query.Token = Index;
                }
                if (HttpInitialaze())
                {
                    // Each call overwrites the instance buffer, so the record has to be read
                    // before the next pass of the loop.
                    result = HttpQueryServiceConfiguration(IntPtr.Zero, ConfigurationID.UrlAclInfo, ref query, Marshal.SizeOf(typeof(Query)), prvOutput, MAX_BUFFER_SIZE_8KB, out dataSize, IntPtr.Zero);
                }
                else
                {
                    yield break;
                }

                if (result == 0)
                {
                    // PtrToStructure builds managed strings from the LPWStr pointers, so the
                    // yielded URL stays valid after the buffer is reused.
                    var output = (Set)Marshal.PtrToStructure(prvOutput, typeof(Set));
                    var url = output.Key.UrlPrefix;

                    // With a filter, non-matching URLs are skipped and the walk continues. With an
                    // exact URL, the single hit ends the loop, because repeating the same Exact
                    // query would return it again. With neither, every URL is yielded.
                    if (urlFilter != null && urlFilter.IsMatch(url))
                    {
                        yield return url;
                    }
                    else
                    {
                        if (urlFilter == null && !string.IsNullOrEmpty(exactUrl))
                        {
                            yield return url;
                            yield break;
                        }
                        else if (urlFilter == null && string.IsNullOrEmpty(exactUrl))
                        {
                            yield return url;
                        }

                    }
                }
                else if (NOT_FOUND == result)
                {
                    // NOT_FOUND ends the sequence with nothing further, for example when the exact
                    // prefix has no reservation.
                    yield break;
                }
                // Index advances even for filtered-out records, so Next reaches each reservation
                // once.
                Index++;
            } while (result == 0);
            // Leaving the loop with any result other than 0 or NO_MORE_ITEMS is an error;
            // NOT_FOUND has already ended the iterator above.
            if (NO_MORE_ITEMS != result)
            {
                throw new InvalidOperationException(string.Format("Quary Urlacl Url error code : {0}", result));
            }
        }

        /// <summary>
        /// Because the flag is static, disposing any instance terminates the API for all instances.
        /// A later operation initializes it again through HttpInitialaze.
        /// </summary>
        public void Dispose()
        {
            lock (LockObject)
            {
                if (IsHttpInitialized)
                {
                    if (prvOutput != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(prvOutput);
                        prvOutput = IntPtr.Zero;
                    }

                    HttpTerminate(HttpInitOption.Configuration, IntPtr.Zero);
                    IsHttpInitialized = false;
                }
            }
        }

        /// <summary>
        /// Returns whether the API is ready. The buffer is allocated even when initialization
        /// fails. A failed HttpInitialize is retried on the next call because the flag stays false.
        /// </summary>
        private bool HttpInitialaze()
        {
            lock (LockObject)
            {
                if (prvOutput == IntPtr.Zero)
                {
                    prvOutput = Marshal.AllocHGlobal(MAX_BUFFER_SIZE_8KB);
                }
                //First need to init Http
                if (!IsHttpInitialized)
                {
                    // Only the configuration part of the API is initialized, which matches the
                    // HttpTerminate option used in Dispose.
                    int Result = HttpInitialize(HttpVersion.Version_2_0, HttpInitOption.Configuration, IntPtr.Zero);
                    if (Result == 0)
                    {
                        IsHttpInitialized = true;
                    }
                }
            }
            return IsHttpInitialized;
        }

        ~Urlacl()
        {
            // The finalizer runs the same cleanup as Dispose.
            Dispose();
        }
    }

#pragma warning disable 0169
#pragma warning disable 0649


    /// <summary>
    /// Field order and packing must match the native layouts these structs are marshalled to; Key
    /// and Param each hold one wide-string pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct HttpVersion
    {
        /// <summary>
        /// Version 2.0 is the only value passed to HttpInitialize in this file.
        /// </summary>
        public UInt16 Major;
        public UInt16 Minor;

        public static HttpVersion Version_0_9 => new HttpVersion() { Major = 0, Minor = 9 };
        public static HttpVersion Version_1_0 => new HttpVersion() { Major = 1, Minor = 0 };
        public static HttpVersion Version_1_1 => new HttpVersion() { Major = 1, Minor = 1 };
        public static HttpVersion Version_2_0 => new HttpVersion() { Major = 2, Minor = 0 };
    }

    /// <summary>
    /// Input for HttpQueryServiceConfiguration: the query kind, the URL key used by Exact, and the
    /// Token index used by Next.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct Query
    {
        [MarshalAs(UnmanagedType.I4)]
        public QueryType Type;

        [MarshalAs(UnmanagedType.Struct)]
        public Key Key;

        public int Token;
    }

    /// <summary>
    /// Record that Add and Remove send and that the query reads back from the buffer: a URL prefix
    /// and its SDDL security descriptor.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct Set
    {
        [MarshalAs(UnmanagedType.Struct)]
        public Key Key;

        [MarshalAs(UnmanagedType.Struct)]
        public Param Param;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct Key
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string UrlPrefix;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct Param
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string StringSecurityDescriptor;
    }

    /// <summary>
    /// Flag values passed to HttpInitialize and HttpTerminate; only Configuration is used here.
    /// </summary>
    enum HttpInitOption : int
    {
        Server = 0x00000001,
        Configuration = 0x00000002,
        DemandCbt = 0x00000004
    }

    /// <summary>
    /// Only Exact and Next are used by the query loop.
    /// </summary>
    enum QueryType : int
    {
        Exact = 0,
        Next = 1,
        Max = 2
    }

    /// <summary>
    /// Selects which configuration store the native calls act on; every call in this file uses
    /// UrlAclInfo.
    /// </summary>
    enum ConfigurationID : int
    {
        IPListenList = 0,
        SSLCertInfo = 1,
        UrlAclInfo = 2,
        Timeout = 3,
        Cache = 4,
        SslSniCertInfo = 5,
        SslCcsCertInfo = 6
    }
}
