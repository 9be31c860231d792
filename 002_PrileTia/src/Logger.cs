/*
 * Gives the program a static logging interface with Info, Debug, Warn, Error and Fatal levels.
 * Each level takes a plain message, a message with an exception, or a format string with one to
 * three arguments or a params array. Every method body is empty, so calls have no effect, and
 * arguments are neither formatted nor written anywhere.
 */
using System;
using UnityEngine;

public static class Logger
{
    public static void Info(object msg)
    {
    }
    public static void Debug(object msg)
    {
    }
    public static void Warn(object msg)
    {
    }
    public static void Error(object msg)
    {
    }
    public static void Fatal(object msg)
    {
    }
    /// <summary>
    /// An exception passed here is ignored in the same way as the message.
    /// </summary>
    public static void Info(object msg, Exception e)
    {
    }
    public static void Debug(object msg, Exception e)
    {
    }
    public static void Warn(object msg, Exception e)
    {
    }
    public static void Error(object msg, Exception e)
    {
    }
    public static void Fatal(object msg, Exception e)
    {
    }
    /// <summary>
    /// Calls with up to three arguments bind to the fixed-arity overloads rather than the params
    /// overload, so no array is built for them. Because nothing is formatted, a format string that
    /// does not match its arguments raises no error.
    /// </summary>
    public static void InfoFormat(string msg, object arg0)
    {
    }
    public static void InfoFormat(string msg, object arg0, object arg1)
    {
    }
    public static void InfoFormat(string msg, object arg0, object arg1, object arg2)
    {
    }
    public static void InfoFormat(string msg, params object[] arg)
    {
    }
    public static void DebugFormat(string msg, object arg0)
    {
    }
    public static void DebugFormat(string msg, object arg0, object arg1)
    {
    }
    public static void DebugFormat(string msg, object arg0, object arg1, object arg2)
    {
    }
    public static void DebugFormat(string msg, params object[] arg)
    {
    }
    public static void WarnFormat(string msg, object arg0)
    {
    }
    public static void WarnFormat(string msg, object arg0, object arg1)
    {
    }
    public static void WarnFormat(string msg, object arg0, object arg1, object arg2)
    {
    }
    public static void WarnFormat(string msg, params object[] arg)
    {
    }
    public static void ErrorFormat(string msg, object arg0)
    {
    }
    public static void ErrorFormat(string msg, object arg0, object arg1)
    {
    }
    public static void ErrorFormat(string msg, object arg0, object arg1, object arg2)
    {
    }
    public static void ErrorFormat(string msg, params object[] arg)
    {
    }
    public static void FatalFormat(string msg, object arg0)
    {
    }
    public static void FatalFormat(string msg, object arg0, object arg1)
    {
    }
    public static void FatalFormat(string msg, object arg0, object arg1, object arg2)
    {
    }
    public static void FatalFormat(string msg, params object[] arg)
    {
    }
}
