/*
 * Extension helpers that turn a logged object and its arguments into the final text line.
 * FormatWithException, FormatObject and the Format*Args helpers build the text. AppendTypeName
 * optionally prefixes the caller's type. FormatRemote applies masking through RemoteLogWriter when
 * the settings ask for it. The settings-based helpers read only the MaskLog and FormatMessage
 * flags of a LoggerSettings.
 */
using System;
using System.Linq;
using System.Text;

namespace Shared
{
    public static class LogMessageHelper
    {
        internal static string FormatWithException(this Object message, Exception ex)
        {
            // Labels stay in the array even when their values are null, so a null exception still
            // yields the labels with empty parts. Inner exception text comes first, then the full
            // exception, then the stack trace.
            string exceptionMessage = (new String[] { "InnerException: " , ex == null ? null : ex.InnerException == null ? null : ex.InnerException.ToString() ,
                                                "\nMessage:" , ex == null ? null : ex.ToString() ,
                                                "\nStackTrace:", ex == null ? null : ex.StackTrace}).Concat();

            return "{0}\nException: {1}".FormatString(message, exceptionMessage);
        }

        internal static string FormatObject(this Object message)
        {
            // A null message throws NullReferenceException here, as it does in FormatRemote.
            return message.ToString(); 
        }

        internal static string FormatText(this string message, object arg0)
        {
            return message.FormatWith(arg0);
        }

        internal static string FormatTwoArgs(this string message, object arg0, object arg1)
        {
            return message.FormatWith(new Object[] { arg0, arg1 });
        }

        internal static string FormatThreeArgs(this string message, object arg0, object arg1, object arg2)
        {
            return message.FormatWith(new Object[] { arg0, arg1, arg2 });
        }

        internal static string FormatParams(this string message, params object[] args)
        {
            return message.FormatWith(args);
        }

        internal static string FormatWithProvider(this IFormatProvider provider,string message, params object[] args)
        {
            return provider.FormatWith(message,args);
        }

        internal static string AppendTypeName(this LoggerSettings loggerSettings, Type callingType, string message)
        {
            if (loggerSettings.FormatMessage)
            {
                // With FormatMessage on, type Foo and message "started" give "Foo started". With
                // it off, the message is returned as is.
                return new StringBuilder().Append(callingType.Name).Append(" ").Append(message).ToString();
            }
            return message;

        }
        
        internal static string FormatRemote(this LoggerSettings loggerSettings, object message, out bool isGetValueCalled)
        {
            // The flag is cleared first so the unmasked path reports false.
            isGetValueCalled = false;
            if (loggerSettings.MaskLog)
            {
                // A new writer is created and disposed for every masked message; its out flag is
                // passed straight back to the caller.
                using (var remoteLogWriter = new RemoteLogWriter())
                {
                    return remoteLogWriter.FormatRemote(message.ToString(), out isGetValueCalled);
                }
            }         
            return message.ToString();
        }
    }
}
