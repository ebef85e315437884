/*
 * Appends error and debug entries to a text log file, or writes an error message to the Windows
 * Application event log when asked. Both text paths pick the target file the same way: the static
 * strLogFilePath if it is set, otherwise a dated file under the user's ApplicationData folder,
 * which is stored in strLogFilePath when it had to be created. All state lives in static fields,
 * including one StreamWriter that each write opens and closes. ErrorRoutine turns any exception
 * into a false result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using SharePointPOC.Controllers;

namespace SharePointOnlineConnector
{
    class Logger
    {
        /// <summary>
        /// Returns true when the entry was written. With bLogType true, only the exception message
        /// goes to the Application event log under the source "ErrorSample", and that source is
        /// registered first if it is missing. Otherwise CustomErrorRoutine writes the text file.
        /// Any exception in either branch, including from registering the source, yields false.
        /// </summary>
        public static bool ErrorRoutine(Exception objException, bool bLogType = false)
        {
            try
            {
                if (bLogType == true)
                {
                    string sLog = "ErrorSample";

                    if (!EventLog.SourceExists(sLog))
                        EventLog.CreateEventSource(sLog, "Application");
                    using (EventLog ELog = new EventLog())
                    {
                        ELog.Source = sLog;
                        ELog.WriteEntry(objException.Message, EventLogEntryType.Error);
                    }
                }

                else                    // On function call
                    if (CustomErrorRoutine(objException) == false)  //Call custom error routine to write in a text file
                        return false;

                return true;
            }
            catch (Exception)
            { return false; }           //If code has reached here it means error discription is not written. Something seriously went wrong.

        }  // End Of ErrorRoutine

        /// <summary>
        /// This is an instance property over a static field, so setting it on any instance changes
        /// the path used by every static logging call.
        /// </summary>
        public string LogFilePath { get { return strLogFilePath; } set { strLogFilePath = value; } }

        /// <summary>
        /// Picks the file path and then hands the writing to WriteErrorLog. For a preset path, the
        /// folder is created and an empty file is opened and closed, so the file exists before
        /// writing. If the folder cannot be made, it returns false without writing.
        /// </summary>
        private static bool CustomErrorRoutine(Exception objException)
        {
            string strPathName = string.Empty;

            // An empty result from GetLogFilePath is still passed on. StreamWriter then throws on
            // the empty path inside WriteErrorLog, which reports false.
            if (strLogFilePath.Equals(string.Empty))
            {
                strPathName = GetLogFilePath();
            }
            else
            {
                if (!File.Exists(strLogFilePath))
                {
                    if (!CheckDirectory(strLogFilePath))
                        return false;

                    FileStream objfilestream = new FileStream(strLogFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                    objfilestream.Close();

                }
                strPathName = strLogFilePath;
            }

            bool bReturnValue = true;

            if (!WriteErrorLog(strPathName, objException))
            {
                // This means exception encountered while creating or writing to a text file
                bReturnValue = false;
            }

            return bReturnValue;   //Successfully wrote the error details in the text file

        } // End custom error


        /// <summary>
        /// Appends one block of labelled lines, ends it with a separator row, and closes the
        /// writer. A null Source, TargetSite or StackTrace, as on an exception that was never
        /// thrown, makes its line throw. The Close in the catch still flushes the lines already
        /// written, so a partial block can remain in the file.
        /// </summary>
        private static bool WriteErrorLog(string strPathName, Exception objException)
        {
            bool bReturnValue = false;

            try
            {
                sw = new StreamWriter(strPathName, true);

                sw.WriteLine("Source        : " + objException.Source.Trim());
                sw.WriteLine("Method        : " + objException.TargetSite.Name);
                sw.WriteLine("Date        : " + DateTime.Now.ToShortDateString());
                sw.WriteLine("Time        : " + DateTime.Now.ToLongTimeString());
                sw.WriteLine("Computer    : " + Dns.GetHostName());
                sw.WriteLine("Error        : " + objException.Message.Trim());
                sw.WriteLine("Stack Trace    : " + objException.StackTrace.Trim());
                sw.WriteLine("^^-------------------------------------------------------------------^^");

                sw.Flush();
                sw.Close();

                bReturnValue = true;
            }
            catch (Exception ex)
            {
                // This means exception encountered while creating or writing to a text file
                if (sw != null)
                    sw.Close();
                bReturnValue = false;
            }

            return bReturnValue;
        } //End WriteErrorLog

        /// <summary>
        /// Writes only when Globals.isDebugLog is true. A null message ends in false.
        /// </summary>
        public static bool WriteStringLog(string strMessage)
        {
            // Debug logging being off returns false, the same result as a failed write.
            if (Globals.isDebugLog == false)
            {
                return false;
            }

            string strPathName = string.Empty;

            // Resolves the path the same way as CustomErrorRoutine. Here the FileStream creation
            // sits outside the try, so an error creating a preset file is not caught by this
            // method.
            if (strLogFilePath.Equals(string.Empty))
            {
                strPathName = GetLogFilePath();
            }
            else
            {
                if (!File.Exists(strLogFilePath))
                {
                    if (!CheckDirectory(strLogFilePath))
                        return false;

                    FileStream objfilestream = new FileStream(strLogFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                    objfilestream.Close();

                }
                strPathName = strLogFilePath;
            }


            bool bReturnValue = false;

            try
            {
                sw = new StreamWriter(strPathName, true);

                sw.WriteLine("Source        : " + strMessage.Trim());
                sw.WriteLine("Date        : " + DateTime.Now.ToShortDateString());
                sw.WriteLine("Time        : " + DateTime.Now.ToLongTimeString());
                sw.WriteLine("Computer    : " + Dns.GetHostName());
                sw.WriteLine("^^-------------------------------------------------------------------^^");

                sw.Flush();
                sw.Close();

                bReturnValue = true;
            }
            catch (Exception ex)
            {
                // This means exception encountered while creating or writing to a text file
                if (sw != null)
                    sw.Close();
                bReturnValue = false;
            }

            return bReturnValue;
        } 

        private static string GetAppDataDir()
        {
            // Builds ApplicationData, then FrameProductName, then FrameVersionString.
            // CreateDirectory makes every missing level in one call.
            string sPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), FrameProductName);

            sPath = System.IO.Path.Combine(sPath, FrameVersionString);

            if (!Directory.Exists(sPath))
                Directory.CreateDirectory(sPath);

            return sPath;
        }


        /// <summary>
        /// Check to see if folder is there for the given date. If not then generate a new file.
        /// </summary>
        private static string GetLogFilePath()
        {
            string strPath = string.Empty;
            try
            {
                // The name puts day, month and four-digit year in that order, so each calendar day
                // gets its own file.
                strPath = GetAppDataDir() + "\\FM_SPOnline_LogFile_" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt";
                // An existing file is returned without being stored in strLogFilePath, so the next
                // call resolves the path again. Only a newly created file is cached, and once
                // cached, later calls keep using it even after the date changes.
                if (File.Exists(strPath))
                    return strPath;

                if (!CheckDirectory(strPath))
                    return string.Empty;

                FileStream objfilestream = new FileStream(strPath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                objfilestream.Close();
                strLogFilePath = strPath;
                return strPath;

            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }


        private static bool CheckDirectory(string strLogPath)
        {
            try
            {
                // Everything before the last backslash is taken as the folder. A path with no
                // backslash gives -1, Substring throws, and the method returns false.
                int lastIndex = strLogPath.Trim().LastIndexOf("\\");
                string strDirecName = strLogPath.Trim().Substring(0, lastIndex);

                if (Directory.Exists(strDirecName) == false)
                    Directory.CreateDirectory(strDirecName);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// These are the folder names GetAppDataDir uses under ApplicationData. They are public and
        /// writable, so changing them moves where default logs are created.
        /// </summary>
        public static string FrameProductName = @"Adobe\FrameMaker";
        public static string FrameVersionString = "SharePointOnline";

        public static string strLogFilePath = string.Empty;

        /// <summary>
        /// Each write assigns a new writer here and closes it before returning. The field lets the
        /// catch blocks close the writer that was opened.
        /// </summary>
        private static StreamWriter sw = null;
    }
}
