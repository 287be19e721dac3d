/*
 * Sends each Unity log message over TCP to a fixed host and port, tagged with the device name. The
 * static constructor builds the single instance and passes LogHandler to IgApp's
 * RegisterLogCallback. LogHandler formats each entry, and LogIt reconnects and writes it. A new
 * connection is opened for every message, and a failed connect turns sending off until Enable is
 * called.
 */
using System;
using System.Net.Sockets;
using System.IO;
using UnityEngine;

public class IgTracingMonitor
{
    static public IgTracingMonitor GetInstance()
    {
        return instance;
    }

    static public string GetGuid()
    {
        return instance.guid;
    }
    
    static public bool Enabled()
    {
        return instance.enabled;
    }

    static public void Enable()
    {
        instance.enabled = true;
    }

    static public void Disable()
    {
        instance.enabled = false;
    }

    static public void LogHandler(String logString, String stackTrace, LogType type)
    {
        instance.LogIt(logString, stackTrace, type);
    }

    public void LogIt(String logString, String stackTrace, LogType type)
    {
        // For asserts, errors and exceptions that arrive without a stack trace, the current
        // Environment stack trace is used instead; the entry is sent as type:message:trace.
        if (type == LogType.Assert || type == LogType.Error || type == LogType.Exception)
        {
            if (stackTrace == null || stackTrace == string.Empty)
                stackTrace = Environment.StackTrace;
        }
           
        LogIt(type.ToString() + ":" + logString + ":" + stackTrace);
    }

    public void LogIt(String message)
    {
        const bool success = true;

        // && short-circuits, so no connection is tried while disabled; if connecting fails,
        // enabled becomes false and only Enable sets it back.
        enabled = enabled && (SetupSocket() == success);

        if (enabled)
        {
            try
            {
                // Each record is framed as <guid>, then the message, then an <EOF> marker; write
                // errors are swallowed and leave enabled unchanged.
                writer.Write("<" + guid.ToString() + ">");
                writer.Write(message + "<EOF>");
                writer.Flush();
            }
            catch (Exception)
            {
            }
        }
    }

    private bool SetupSocket()
    {
        // Any previous connection is closed first, so each call opens a fresh TcpClient.
        if (socket != null)
            socket.Close();

        try
        {
            socket = new TcpClient(host, port);
            stream = socket.GetStream();
            writer = new StreamWriter(stream);
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    private TcpClient socket;
    private NetworkStream stream;
    private StreamWriter writer;
    private String guid;

    private String host = "192.168.2.147";
    private int port = 11000;
    private bool enabled = true;

    private static IgTracingMonitor instance;

    private IgTracingMonitor()
    {
    }

    static IgTracingMonitor()
    {
        instance = new IgTracingMonitor();
        instance.guid = SystemInfo.deviceName;
        IgSingletonMonoBehaviourAuto<IgApp>.i.RegisterLogCallback(LogHandler);
    }
}
