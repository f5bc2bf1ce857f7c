/*
 * Writes an exception to an append-only log file in the user application folder and to Trace. It
 * writes one line per stack frame, then the raw stack trace, and then shows a message box from
 * resource strings. Every fragment goes through PrintMessage, which opens, appends to and closes
 * the file each time. The first successful call in the process first deletes the log if it has
 * grown past 100000 bytes.
 */
using System;
using System.IO;

namespace BIMConnect.Utils
{
    /// <summary>
    /// Implementation of the ExceptionDumper
    /// </summary>
    public class ExceptionDumper
    {
        #region ExceptionDumper

        /// <summary>
        /// This flag is set only after the first size check succeeds and is never cleared here, so
        /// the check runs once per process.
        /// </summary>
        private static bool m_bCheckedForBigSize;

        /// <summary>
        /// Dumps Exceptions to the file
        /// </summary>
        /// <param name="e">The exception object</param>
        public static void DumpException(Exception e)
        {
            PrintMessage(System.DateTime.Now.ToString());
            PrintMessage("\n");

            // Passing true records file and line details, which are present only when debug
            // symbols are available.
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            int frameIndex = 0;
            foreach (System.Diagnostics.StackFrame frame in st.GetFrames())
            {
                System.Reflection.MethodBase methodbase = frame.GetMethod();

                // padding
                PrintMessage(frameIndex.ToString("d02"));
                if (methodbase.IsStatic)
                {
                    PrintMessage(" static ");
                }
                if (methodbase.IsVirtual)
                {
                    PrintMessage(" virtual ");
                }
                if (methodbase.IsPublic)
                {
                    PrintMessage(" public ");
                }

                // Constructors are a MethodBase but not a MethodInfo, so they print as " void ".
                if (methodbase is System.Reflection.MethodInfo)
                {
                    System.Reflection.MethodInfo methodInfo = (System.Reflection.MethodInfo)methodbase;
                    PrintMessage(" ");
                    PrintMessage(methodInfo.ReturnType.ToString());
                    PrintMessage(" ");
                }
                else
                {
                    PrintMessage(" void ");
                }

                if (methodbase.DeclaringType != null)
                {
                    PrintMessage(methodbase.DeclaringType.FullName);
                    PrintMessage(".");
                }

                PrintMessage(methodbase.Name);
                PrintMessage(" ");

                if (methodbase.GetParameters() != null)
                {
                    int cntMethodParams = methodbase.GetParameters().Length;
                    if (methodbase.GetParameters().Length != 0)
                    {
                        PrintMessage(" (");
                        int i = 0;
                        foreach (System.Reflection.ParameterInfo param in frame.GetMethod().GetParameters())
                        {
                            PrintMessage(param.ParameterType.ToString());
                            PrintMessage(" ");
                            PrintMessage(param.Name);
                            // A comma goes between parameters but not after the last one: two
                            // parameters print as "(A a,B b)".
                            if (i != cntMethodParams - 1)
                            {
                                PrintMessage(",");
                            }
                            ++i;
                        }
                        PrintMessage(") ");
                    }
                }

                // Zero offsets are left out, as are file names that are null.
                if (frame.GetILOffset() != 0)
                {
                    PrintMessage("+ ");
                    PrintMessage(frame.GetILOffset().ToString());
                    PrintMessage(" bytes(IL) ");
                }

                if (frame.GetNativeOffset() != 0)
                {
                    PrintMessage("+ ");
                    PrintMessage(frame.GetNativeOffset().ToString());
                    PrintMessage(" bytes(Native) ");
                }

                if (frame.GetFileName() != null)
                {
                    PrintMessage(" file:");
                    PrintMessage(frame.GetFileName().ToString());
                    PrintMessage(" ");
                }

                if (methodbase.Module != null)
                {
                    PrintMessage(" module:");
                    PrintMessage(methodbase.Module.Name);
                    PrintMessage(" ");
                }

                PrintMessage("\n");
                frameIndex = frameIndex + 1;

            }

            PrintMessage("Stack trace : \n" + e.StackTrace + "\n");

			// Shown only after all log writes, and it blocks until the user dismisses it.
			System.Windows.Forms.MessageBox.Show(BIMConnectResManager.GetString("R177"),
				BIMConnectResManager.GetString("R176"),
				System.Windows.Forms.MessageBoxButtons.OK,
			System.Windows.Forms.MessageBoxIcon.Exclamation);

		}

        private static string ExceptionDumpFilePath()
        {
            return System.IO.Path.Combine(
                RevitLinkUtils.GetOrCreateUserApplicationPath(),
              "BIMConnectLog.err");
        }

        private static bool CheckedForBigSize()
        {
            return m_bCheckedForBigSize;
        }

        /// <summary>
        /// Returns the previous value, which the caller here ignores.
        /// </summary>
        private static bool SetCheckedForBigSize(bool bSet)
        {
            bool bOld = m_bCheckedForBigSize;
            m_bCheckedForBigSize = bSet;
            return bOld;
        }

        private static void CheckForBigSize()
        {
            string strFile = ExceptionDumper.ExceptionDumpFilePath();
            bool bSizeBig = false;
            // Append mode creates the file if it is missing, so the length check always has a
            // stream to read.
            StreamWriter fOut = new StreamWriter(strFile, true);
            if (fOut.BaseStream.Length > 100000)
                bSizeBig = true;
            fOut.Flush(); //no more writes we need the file shut
            fOut.Close();

            // The oversized log is deleted whole, and the next write starts a new file.
            if (bSizeBig)
                File.Delete(strFile);

        }

        private static void PrintMessage(string str)
        {
            try
            {
                // If CheckForBigSize throws, the flag stays false and the check is tried again on
                // the next message.
                if (!CheckedForBigSize())
                {
                    CheckForBigSize();
                    SetCheckedForBigSize(true);
                }
                // Open the stream and write to it. 
                System.IO.StreamWriter fOut = new System.IO.StreamWriter(ExceptionDumper.ExceptionDumpFilePath(), true);
                fOut.Write(str);
                fOut.Flush(); //no more writes we need the file shut
                fOut.Close();
            }
            catch (Exception)
            {
            }
            // This runs even when the file write failed, because the catch above swallows IO
            // errors.
            System.Diagnostics.Trace.Write(str);
        }

        #endregion
    }
}
