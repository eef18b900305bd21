/*
 * Reports CustomSentryException instances to Sentry, throttled to once per hour for each error
 * code. CheckTimestamp keeps the last send time for each code in sentrylog.json, in a folder named
 * after the launcher title under local application data. WriteLog serializes the whole updated
 * list back to that file. SendException initializes the SDK only for the length of its using
 * block, attaches the exception's extra fields and captures it.
 */
using Newtonsoft.Json;
using Sentry;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;


namespace LauncherBase
{
    public class SentryApi
    {
        private struct Error
        {
            public int code;
            public long timestamp;
        }
        struct ErrorData
        {
            public List<Error> data;
        }
        [SuppressMessage("Style", "IDE1006:명명 스타일", Justification = "<보류 중>")]
        [SuppressMessage("CodeQuality", "IDE0051:사용되지 않는 private 멤버", Justification = "<보류 중>")]
        [Obfuscation(Feature = "virtualization", Exclude = false)]
        public static void SendException(CustomSentryException ex)
        {
                if (CheckTimestamp(ex.Code))
                {
                    using (SentrySdk.Init(LauncherConfig.SENTRY_DSN))
                    {
                        SentrySdk.ConfigureScope(scope =>
                        {
                            try
                            {
                                // The try/catch means a failure while copying extras, such as a
                                // null extraMsg, still lets the exception be captured.
                                foreach (var item in ex.extraMsg)
                                {
                                    scope.SetExtra(item.Key, item.Value);
                                }
                            }
                            catch
                            {
                            }
                            // Capture runs inside the scope callback, after the extras have been
                            // set on that scope.
                            SentrySdk.CaptureException(ex);
                        });
                    }
                }
        }
        static bool CheckTimestamp(int code)
        {
            string tempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + LauncherConfig.TITLE_NAME;
            //폴더 없으면 생성
            DirectoryInfo directoryInfo = new DirectoryInfo(tempPath);
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }
            long timestamp = DateTimeOffset.Now.ToUnixTimeSeconds();
            string filePath = tempPath + "\\sentrylog.json";
            try
            {
                List<Error> errors = new List<Error>();
                // A missing or unreadable log file throws here, and the catch below replaces it
                // with a log holding only this code.
                errors = JsonConvert.DeserializeObject<ErrorData>(File.ReadAllText(filePath)).data;
                for (int i= 0; i < errors.Count;i++)
                {
                    Error error = errors[i];
                    if (error.code == code)
                    {
                        // 3600 seconds is one hour. For example, stored 1000 and now 4601 gives a
                        // resend, and the entry is overwritten with 4601.
                        if (error.timestamp + 3600 < timestamp)//1시간 지났으면 다시 보내기
                        {
                            WriteLog(filePath, code, timestamp, errors, i);
                            return true;
                        }
                        // Still within the hour, so nothing is sent and the file is left
                        // unchanged.
                        return false;
                    }
                }
                // A code seen for the first time is appended and sent.
                WriteLog(filePath, code, timestamp, errors);
                return true;
            }
            catch
            {
                WriteLog(filePath, code, timestamp, new List<Error>());
                return true;
            }
        }
        static void WriteLog(string path, int code, long timestamp, List<Error> errors, int index = -1)
        {
            Error temp;
            // An index of -1 means append; any other index replaces that entry in place, since
            // Error is a struct stored by value in the list.
            if (index!=-1)
            {
                temp.code = code;
                temp.timestamp = timestamp;
                errors[index] = temp;
            }
            else
            {
                temp.code = code;
                temp.timestamp = timestamp;
                errors?.Add(temp);
            }
            ErrorData erroData = new ErrorData();
            erroData.data = errors;
            string temp2 = JsonConvert.SerializeObject(erroData);
            File.WriteAllText(path, temp2);
        }
    }
}
