/*
 * Static helpers that locate the directory of the assembly holding this code, convert to and from
 * JSON, XML and UTF-8 Base64, and run an external process to completion. Each converter catches
 * its own exceptions, logs them through the class logger and returns null or default(T) instead of
 * throwing, so callers must check the result. RunProcess does its waiting on a pool thread,
 * gathers both output streams into one buffer and reports only whether the exit code was zero.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using NLog;
using OCCommon.Extensions;

namespace OCCommon.Types
{
    public static class Utils
    {
        /// <summary>
        /// Assigns the logger before any helper can run, since every helper logs its failures
        /// through it.
        /// </summary>
        static Utils()
        {
            Log = LogManager.GetCurrentClassLogger();
        }

        #region Static Functions

            public static string BaseDir()
            {
                        
                // GetDirectoryName drops the file name from the assembly's full path, so a
                // location such as C:\app\lib.dll yields C:\app.
                return Path.GetDirectoryName(
                    GetExecutingAssembly().Location);
            }

            public static Assembly GetExecutingAssembly()
            {
                // Called from this class, so it returns the assembly that contains Utils, not the
                // caller's assembly.
                return Assembly.GetExecutingAssembly();
            }
            
            public static string SerializeJson<T>(
                this T dataObject)
            {
                // Stays null if serialization throws, which is the only failure signal callers
                // get.
                string ret = null;
        
                try
                {
                    ret = Newtonsoft.Json.JsonConvert.SerializeObject(dataObject);
                }
                catch(Exception ex)
                {
                    Log.Error(ex, "Threw while SerializeJson");
                }
        
                return ret;
            }
        
            public static T DeserializeJson<T>(
                this string data)
            {
                // Left as default(T) when conversion fails, which is null for classes.
                var ret = default(T);
        
                try
                {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(data);
                }
                catch(Exception ex)
                {
                    Log.Error(ex, "Threw while DeserializeJson");
                }
        
                return ret;
            }
        
            public static T DeserializeXml<T>(
                string xml)
            {
                var ret = default(T);
        
                // Input that fails IsValid returns default(T) at once, without building a
                // serializer.
                if (!xml.IsValid())
                {
                    return default(T);
                }

                try
                {
                    using (var mem = GenerateStreamFromString(xml))
                    {
                        // XmlSerializer maps the root element by T's XML mapping; a mismatched
                        // root or malformed text throws and is logged below.
                        var reader = new XmlSerializer(typeof(T));
            
                        ret = (T)reader.Deserialize(mem);
                    }
                }
                catch(Exception ex)
                {
                    Log.Error(ex, "Threw while DeserializeXml");
                }

                return ret;
            }
            
            public static MemoryStream GenerateStreamFromString(string value)
            {
                // Null input becomes an empty stream instead of throwing, and the text is encoded
                // as UTF-8.
                return new MemoryStream(
                    Encoding.UTF8.GetBytes(value ?? string.Empty));
            }
        
            public static string Base64Encode(
                string decoded)
            {
                string ret = null;

                try
                {
                    // A null argument throws inside GetBytes and is caught, so the method returns
                    // null; for example "ab" encodes to "YWI=".
                    ret = Convert.ToBase64String(Encoding.UTF8.GetBytes(decoded));
                }
                catch(Exception ex)
                {
                    Log.Error(ex, "Threw while Base64Encode");
                }

                return ret;
            }

            public static string Base64Decode(
                string encoded)
            {
                string ret = null;

                try
                {
                    // Input that is not valid Base64 throws FormatException here, and the method
                    // returns null.
                    var data = Convert.FromBase64String(encoded);

                    ret = Encoding.UTF8.GetString(data);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Threw while Base64Decode");
                }

                return ret;
            }
        
            public static async Task<bool> RunProcess(string filename, string arguments)
            {
                var success = false;
        
                // Task.Run unwraps the async lambda, so this await completes only after the
                // process has exited and its output has been logged; success is set inside and
                // read after.
                await Task.Run(async () =>
                {
                    try
                    {
                        var start = new ProcessStartInfo
                        {
                            UseShellExecute = false,
                            CreateNoWindow = true,
                            FileName = filename,
                            Arguments = arguments,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true
                        };
        
                        var sb = new StringBuilder();
                    
                        using (var proc = new Process())
                        {
                            // Both handlers append to one buffer under a lock because the output
                            // and error readers can raise events at the same time; at stream end
                            // each raises once with null Data, adding an empty line that Trim
                            // later removes.
                            proc.OutputDataReceived += (
                                sender,
                                args) =>
                            {
                                lock (sb)
                                {
                                    sb.AppendLine(args.Data);
                                }
                            };
            
                            proc.ErrorDataReceived += (
                                sender,
                                args) =>
                            {
                                lock (sb)
                                {
                                    sb.AppendLine(args.Data);
                                }
                            };
        
                            proc.StartInfo = start;
            
                            proc.Start();
            
                            // Reading starts right after Start so the child's redirected pipes are
                            // drained while it runs and a full pipe cannot stall it.
                            proc.BeginOutputReadLine();
                            proc.BeginErrorReadLine();
            
                            if (!proc.HasExited)
                            {
                                await Task.Delay(TimeSpan.FromMilliseconds(20));
                            }
            
                            int? exitCode = null;
            
                            // ExitCode throws InvalidOperationException while the process is still
                            // running, so the loop polls every 100 ms until it returns a value.
                            while (!exitCode.HasValue)
                            {
                                try 
                                {
                                    exitCode = proc.ExitCode;
                                }
                                catch (InvalidOperationException)
                                {
                                    await Task.Delay(TimeSpan.FromMilliseconds(100));
                                }
                            }

                            // Wait for the asynchronous readers to deliver the last of the output
                            proc.WaitForExit();
                            
                            // The loop ends only with a value, so success is true exactly when the
                            // exit code is 0; an exit code of 1 gives false.
                            success = exitCode.HasValue && exitCode.Value == 0;
                        }
        
                        // Combined output is logged as a warning whenever it is non-empty, even
                        // when the process succeeded.
                        var str = sb.ToString().Trim();
        
                        if (str.IsValid())
                        {
                            Log.Warn("Message from external process: " + str);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Start failures, such as a file that cannot be found, land here and leave
                        // success false.
                        Log.Error(ex, "Threw while RunProcess");
                    }
                });
            
                return success;
            }
        
        #endregion Static Functions

        #region Member Data

            private static readonly Logger Log;
        
        #endregion Member Data
    }
}
