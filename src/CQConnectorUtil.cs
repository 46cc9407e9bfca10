/*
 * Static helpers for a connector's client side: timestamped logging to a per-user log file,
 * per-session working-folder bookkeeping, relative-path computation and small local-file
 * operations. All state is static and shared by every caller and thread. Log entries come in
 * start/end pairs: a start pushes the current time onto dateStack, and the matching end pops it to
 * report a duration. Session folders must first be registered by createCRXApplicationDir, which
 * fills the two session maps that getWorkingApplicationDir, getViewOnlyApplicationDir and cleanUp
 * read back. Every log write goes through one private appender that locks on the shared log File.
 */
using System;
using java.io;
using java.nio;
using java.nio.channels;
using java.nio.charset;
using java.text;
using java.util;
using java.util.regex;
using org.apache.commons.io;

    public class CQConnectorUtil : java.lang.Object
    {
        /// <summary>
        /// Default root for session folders, under the Windows APPDATA folder; SetUserArea can
        /// replace it and createCRXApplicationDir falls back to it.
        /// </summary>
        private static string userAreaDir = java.lang.System.getenv("APPDATA") + "\\Adobe\\FrameMaker\\CQ";
        /// <summary>
        /// LIFO of start times, so nested start/end log pairs match the most recent unmatched
        /// start.
        /// </summary>
        public static Stack dateStack = new Stack();
        public static bool m_enableLogging = true;
        public static bool m_enableExplicitLockUnlockMenus = false;
        /// <summary>
        /// Session id to folder name, written by createCRXApplicationDir.
        /// </summary>
        internal static HashMap m_sessionConnNameMap = new HashMap();
        /// <summary>
        /// Session id to the root folder that the session's name is joined onto.
        /// </summary>
        internal static HashMap m_sessionUserAreaList = new HashMap();
        internal static HashMap m_sessionCustomPackageInstalledMap = new HashMap();
        internal static HashMap m_sessionIgnoreLockTokensMap = new HashMap();
        private static string m_msgNodeIsLocked;
        private static string m_msgNodeNameHasInvalidChars;
        private static string fileName = java.lang.System.getenv("APPDATA") + "\\Adobe\\FrameMaker\\CQ\\cqconnectorj.log";
        /// <summary>
        /// Single File instance that also serves as the lock object, so concurrent log appends
        /// don't interleave.
        /// </summary>
        private static File logFile = new File(fileName);
        public static string FILELOCKEDSTRING = "locked";
        public static string FILEUNLOCKEDSTRING = "unlocked";
        public static string NULLSTRING = "null";
        public static string OWNERSTATUSSEPARATOR = ":";
        public static string EMPTYSTRING = "";

        public CQConnectorUtil()
        {
        }

        public static void WriteStringToLog(string message)
        {
            WriteStringToLog(message, "", false);
        }

        public static void WriteStringToLog(string message, string nodePath)
        {
            WriteStringToLog(message, nodePath, false);
        }

        public static void WriteStringToLog(string message, bool end)
        {
            WriteStringToLog(message, "", end);
        }

        /// <summary>
        /// When end is false this writes a start line and pushes the time; when true it pops that
        /// time and prints the difference. For example, a start at 10:00:00.000 and an end at
        /// 10:00:01.250 log "duration = (1250 ms)". A separator line is written before either. Any
        /// exception, including a pop on an empty stack, is swallowed.
        /// </summary>
        public static void WriteStringToLog(string message, string nodePath, bool end)
        {
            if (!m_enableLogging)
            {
                return;
            }
            try
            {
                SimpleDateFormat dateFormat = new SimpleDateFormat("dd/MM/yyyy HH:mm:ss");
                Date now = new Date();
                string formattedNow = dateFormat.format(now);
                Date localTime = GetLocalTime();
                string nodePart = "";
                string prefix = "[AEM]";
                // The thread id lets readers tell apart entries from concurrent callers, since the
                // single shared stack pairs starts and ends across threads.
                prefix = prefix + " [Thread = " + java.lang.Thread.currentThread().getId() + "]";
                if (nodePath.Length != 0)
                {
                    nodePart = " [" + nodePath + "]";
                }
                writeStringToFile(fileName, "=======================================================================================================================================================================================================\n");
                if (!end)
                {
                    writeStringToFile(fileName, prefix + nodePart + message + " start = (" + formattedNow + ") " + "\n");
                    dateStack.push(localTime);
                }
                else
                {
                    Date startTime = (Date)dateStack.pop();
                    writeStringToFile(fileName, prefix + nodePart + message + " end = (" + formattedNow + "), duration = (" + (localTime.getTime() - startTime.getTime()) + " ms)" + ") " + "\n");
                }
            }
            catch (Exception)
            {
            }
        }

        public static void WriteStackToLog(Exception t)
        {
            WriteStackToLog(t, "");
        }

        /// <summary>
        /// Goes through the start branch of WriteStringToLog, so it writes a start line and pushes
        /// a time onto dateStack like any other start entry.
        /// </summary>
        public static void WriteStackToLog(Exception t, string nodePath)
        {
            string stackTrace = getStackTrace(t);
            WriteStringToLog(stackTrace, nodePath);
        }

        /// <summary>
        /// Appends the text as is, with no separator, prefix or timestamp, and whether or not
        /// m_enableLogging is set.
        /// </summary>
        public static void WriteStackToLog(string message)
        {
            writeStringToFile(fileName, message);
        }

        /// <summary>
        /// Drops all pending start times, so a later end entry has nothing left to pair with.
        /// </summary>
        public static void ClearLogStack()
        {
            dateStack.clear();
        }

        /// <summary>
        /// Returns the value of m_enableExplicitLockUnlockMenus unchanged.
        /// </summary>
        public static bool IsLockUnLockMenuDisabled()
        {
            return m_enableExplicitLockUnlockMenus;
        }

        /// <summary>
        /// Returns targetPath relative to basePath, or null for a separator other than "/" or "\\",
        /// for no shared first component, or for any exception. Components are compared
        /// case-insensitively, but the result keeps the target's casing.
        /// </summary>
        public static string getRelativePath(string targetPath, string basePath, string pathSeparator)
        {
            try
            {
                string normalizedTargetPath = FilenameUtils.normalizeNoEndSeparator(targetPath);
                string normalizedBasePath = FilenameUtils.normalizeNoEndSeparator(basePath);
                if (pathSeparator == "/")
                {
                    normalizedTargetPath = FilenameUtils.separatorsToUnix(normalizedTargetPath);
                    normalizedBasePath = FilenameUtils.separatorsToUnix(normalizedBasePath);
                }
                else if (pathSeparator == "\\")
                {
                    normalizedTargetPath = FilenameUtils.separatorsToWindows(normalizedTargetPath);
                    normalizedBasePath = FilenameUtils.separatorsToWindows(normalizedBasePath);
                }
                else
                {
                    return null;
                }

                string[] baseParts = java.lang.String.instancehelper_split(normalizedBasePath, Pattern.quote(pathSeparator));
                string[] targetParts = java.lang.String.instancehelper_split(normalizedTargetPath, Pattern.quote(pathSeparator));

                System.Text.StringBuilder common = new System.Text.StringBuilder();
                int commonIndex = 0;
                // Example with "\\": base C:\a\d gives [C:, a, d] and target C:\a\b\c.txt gives
                // [C:, a, b, c.txt]. The loop stops at index 2 with common "C:\a\" (length 5).
                while (commonIndex < targetParts.Length && commonIndex < baseParts.Length
                    && java.lang.String.instancehelper_equalsIgnoreCase(targetParts[commonIndex], baseParts[commonIndex]))
                {
                    // The last base component is appended without a separator, so when the whole
                    // base matches, the common text ends exactly at the base path.
                    if (commonIndex == baseParts.Length - 1)
                    {
                        common.Append(targetParts[commonIndex]);
                    }
                    else
                    {
                        common.Append(targetParts[commonIndex] + pathSeparator);
                    }
                    commonIndex++;
                }

                if (commonIndex == 0)
                {
                    return null;
                }

                // A base that doesn't exist counts as a file unless the raw basePath ends with the
                // separator.
                bool baseIsFile = true;
                File baseResource = new File(normalizedBasePath);
                if (baseResource.exists())
                {
                    baseIsFile = baseResource.isFile();
                }
                else if (basePath.EndsWith(pathSeparator, StringComparison.Ordinal))
                {
                    baseIsFile = false;
                }

                System.Text.StringBuilder relative = new System.Text.StringBuilder();
                if (baseParts.Length != commonIndex)
                {
                    // A file base sits one level inside its last component, so one fewer "..". In
                    // the example, a nonexistent base C:\a\d is a file: 3-2-1 = 0 ups, giving
                    // "b\c.txt". If it existed as a directory, this would give "..\b\c.txt".
                    int numDirsUp = baseIsFile ? baseParts.Length - commonIndex - 1 : baseParts.Length - commonIndex;
                    for (int i = 0; i < numDirsUp; i++)
                    {
                        relative.Append(".." + pathSeparator);
                    }
                }
                relative.Append(normalizedTargetPath.Substring(common.Length));
                return relative.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// String.valueOf turns a missing map entry into "null", so an unregistered session yields
        /// the path "null\null" rather than an exception.
        /// </summary>
        public static File getWorkingApplicationDir(string cmsSession)
        {
            string path = java.lang.String.valueOf(m_sessionUserAreaList.get(cmsSession)) + "\\" + java.lang.String.valueOf(m_sessionConnNameMap.get(cmsSession));
            return new File(path);
        }

        public static File getViewOnlyApplicationDir(string cmsSession)
        {
            string path = java.lang.String.valueOf(m_sessionUserAreaList.get(cmsSession)) + "\\" + java.lang.String.valueOf(m_sessionConnNameMap.get(cmsSession)) + "_viewOnly";
            return new File(path);
        }

        /// <summary>
        /// An empty userArea falls back to the default root. The session is recorded before the
        /// folder is made, and mkdirs also creates missing parents.
        /// </summary>
        public static void createCRXApplicationDir(string cmsSession, string userArea, string Name)
        {
            string area = userArea.Length != 0 ? userArea : userAreaDir;
            string path = area + "\\" + Name;
            File dir = new File(path);
            m_sessionConnNameMap.put(cmsSession, Name);
            m_sessionUserAreaList.put(cmsSession, area);
            if (!dir.exists())
            {
                dir.mkdirs();
            }
        }

        /// <summary>
        /// Java's File.delete removes only an empty directory, so a view-only folder that still
        /// holds files stays in place.
        /// </summary>
        public static void cleanUp(string cmsSession)
        {
            string path = java.lang.String.valueOf(m_sessionUserAreaList.get(cmsSession)) + "\\" + java.lang.String.valueOf(m_sessionConnNameMap.get(cmsSession)) + "_viewOnly";
            File dir = new File(path);
            if (dir.exists())
            {
                dir.delete();
            }
        }

        /// <summary>
        /// A null or empty folder is ignored. A missing folder is adopted only when createFolder is
        /// set, and mkdir creates just the final component.
        /// </summary>
        public static void SetUserArea(string folder, bool createFolder)
        {
            if (folder != null && folder.Length != 0)
            {
                File dir = new File(folder);
                if (dir.exists())
                {
                    userAreaDir = folder;
                }
                else if (createFolder)
                {
                    dir.mkdir();
                    userAreaDir = folder;
                }
            }
        }

        public static string GetDefaultUserArea()
        {
            return userAreaDir;
        }

        public static string GetNodeIsLockedMessage()
        {
            return m_msgNodeIsLocked;
        }

        public static void SetNodeIsLockedMessage(string message)
        {
            m_msgNodeIsLocked = message;
        }

        public static string GetNodeNameHasInvalidCharsMsg()
        {
            return m_msgNodeNameHasInvalidChars;
        }

        public static void SetNodeNameHasInvalidCharsMsg(string message)
        {
            m_msgNodeNameHasInvalidChars = message;
        }

        /// <summary>
        /// forceDelete also removes directories recursively and throws on failure; that failure is
        /// logged together with its stack trace.
        /// </summary>
        public static void deleteLocalFile(string fileName)
        {
            try
            {
                File file = new File(fileName);
                if (file.exists())
                {
                    FileUtils.forceDelete(file);
                }
            }
            catch (Exception e)
            {
                WriteStringToLog("  {deleteLocalFile} failed", fileName);
                WriteStackToLog(e);
            }
        }

        /// <summary>
        /// setReadOnly reports failure through its return value, so the catch only logs exceptions
        /// thrown by the file calls.
        /// </summary>
        public static void makeLocalFileReadOnly(string fileName)
        {
            try
            {
                File file = new File(fileName);
                if (file.exists())
                {
                    file.setReadOnly();
                }
            }
            catch (Exception)
            {
                WriteStringToLog("  {makeLocalFileReadOnly} failed", fileName);
            }
        }

        /// <summary>
        /// deleteOnExit only schedules removal for when the runtime exits; an existing file stays
        /// on disk until then.
        /// </summary>
        public static void deleteTempFile(string fileName)
        {
            try
            {
                File file = new File(fileName);
                if (file.exists())
                {
                    file.deleteOnExit();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps the whole file read-only and decodes it with the platform default charset; a
        /// missing or unreadable file returns null.
        /// </summary>
        internal static string ReadFile(string fileName)
        {
            try
            {
                FileInputStream stream = new FileInputStream(new File(fileName));
                FileChannel channel = stream.getChannel();
                MappedByteBuffer buffer = channel.map(FileChannel.MapMode.READ_ONLY, 0L, channel.size());
                string content = Charset.defaultCharset().decode(buffer).toString();
                stream.close();
                return content;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Appends to the named file, creating it if needed; any error is swallowed.
        /// </summary>
        public static void WriteStringToFile(string fName, string data)
        {
            try
            {
                File file = new File(fName);
                if (!file.exists())
                {
                    file.createNewFile();
                }
                FileWriter fileWriter = new FileWriter(file.getAbsoluteFile(), true);
                BufferedWriter bufferedWriter = new BufferedWriter(fileWriter);
                bufferedWriter.write(data);
                bufferedWriter.close();
                fileWriter.close();
            }
            catch (Exception)
            {
            }
        }

        private static Date GetLocalTime()
        {
            Calendar calendar = Calendar.getInstance();
            return calendar.getTime();
        }

        /// <summary>
        /// Always appends to logFile, whatever path the caller passes. The lock covers creating,
        /// opening and closing, so each call's text lands as one block.
        /// </summary>
        private static void writeStringToFile(string fileName, string data)
        {
            try
            {
                lock (logFile)
                {
                    if (!logFile.exists())
                    {
                        logFile.createNewFile();
                    }
                    FileWriter fileWriter = new FileWriter(logFile.getAbsoluteFile(), true);
                    BufferedWriter bufferedWriter = new BufferedWriter(fileWriter);
                    bufferedWriter.write(data);
                    bufferedWriter.close();
                    fileWriter.close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Renders the exception's full printed stack trace into a string for logging.
        /// </summary>
        private static string getStackTrace(Exception t)
        {
            StringWriter writer = new StringWriter();
            java.lang.Throwable.instancehelper_printStackTrace(t, new PrintWriter(writer));
            return writer.toString();
        }

        /// <summary>
        /// Runtime exception carrying only a message; getRelativePath reports no common prefix by
        /// returning null, not by throwing.
        /// </summary>
        [Serializable]
        internal class NoCommonPathFoundException : java.lang.RuntimeException
        {
            internal NoCommonPathFoundException(string msg) : base(msg)
            {
            }

            protected NoCommonPathFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            {
            }
        }
    }
