/*
 * Keeps a capped queue of log lines that mirrors Unity log messages and can be saved to or loaded
 * from a text file, one line per entry. ProcessLogMessage formats each message and its stack trace
 * into several lines, then trims the oldest lines down to MaxEntries. Load, the banner methods and
 * Save do not trim. FullText and GetLogZippedStream export the whole queue as text.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/*
*   Utilizes the internal Debug Log callback to persist debug information off to external storage at the root of the application
*   The last 10,000 log messages should be available upon launch of the application
*   An API hook away will be needed to retrieve these logs
*/
public class GameLogs {

    /// <summary>
    /// The cap counts lines, not messages, since one message with its stack trace takes several
    /// entries.
    /// </summary>
    public const int MaxEntries = 10000;
    Queue<string> entries = new Queue<string>();

    public GameLogs() {
    }

    public string FullText {

        get {

            string message = string.Empty;

            foreach (string entry in entries) {
                // Each entry, the last included, ends with a newline, and an empty queue gives an
                // empty string.
                message += entry + "\n";
            }

            return message;
        }
    }

    /// <summary>
    /// A missing file leaves the queue as it is; an existing file replaces it entirely, even when
    /// it holds more than MaxEntries lines.
    /// </summary>
    public void Load(string gameLogsFileName) {
        if (File.Exists(gameLogsFileName)) {

            string[] existingLogs = File.ReadAllLines(gameLogsFileName);

            if (existingLogs != null) {

                entries.Clear();

                foreach (string newEntry in existingLogs) {
                    entries.Enqueue(newEntry);
                }
            }
        }
    }

    public void AppendSessionStartedMessage() {
        entries.Enqueue("|================================================|");
        entries.Enqueue("|                SESSION STARTED                 |");
        entries.Enqueue("|================================================|");
        entries.Enqueue(string.Empty);
    }

    public void AppendSessionEndedMessage() {
        entries.Enqueue("|================================================|");
        entries.Enqueue("|                 SESSION ENDED                  |");
        entries.Enqueue("|================================================|");
        entries.Enqueue(string.Empty);
    }

    public void AppendApplicationLostFocusMessage() {
        entries.Enqueue("|================================================|");
        entries.Enqueue("|             APPLICATION LOST FOCUS             |");
        entries.Enqueue("|================================================|");
        entries.Enqueue(string.Empty);
    }

    public void AppendApplicationGainedFocusMessage() {
        entries.Enqueue("|================================================|");
        entries.Enqueue("|            APPLICATION GAINED FOCUS            |");
        entries.Enqueue("|================================================|");
        entries.Enqueue(string.Empty);
    }

    /// <summary>
    /// Each entry is written as UTF-8 followed by CRLF, and the collected bytes are returned as
    /// Base64 text.
    /// </summary>
    public string GetLogZippedStream() {

        MemoryStream ms = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(ms);
        foreach (string entry in entries) {
            byte[] bytes = Encoding.UTF8.GetBytes(entry + "\r\n");
            writer.Write(bytes, 0, bytes.Length);
        }
        writer.Flush();
        string zipFile = System.Convert.ToBase64String(ms.ToArray());

        return zipFile;
    }

    public void Save(string gameLogsFileName) {
        // Writes one line per entry, which is the form Load reads back.
        File.WriteAllLines(gameLogsFileName, entries.ToArray());
    }

    /// <summary>
    /// Returns true only for the Error and Exception log types.
    /// </summary>
    public bool ProcessLogMessage(string message, string stackTrace, LogType logType) {

        string finalMessage = "[" + logType.ToString() + "] ";

        // Uses local time, short time then short date, in the current culture's format.
        finalMessage += "[" + System.DateTime.Now.ToShortTimeString() + " " + System.DateTime.Now.ToShortDateString() + "] ";

        finalMessage += message;

        entries.Enqueue(finalMessage);

        string stackTraceMessage = "\tStack Trace:\t" + stackTrace;
        // For example, the stack trace A\nB\n yields three lines: the tagged line with A, then B
        // indented by five tabs, then a tabs-only line from the trailing newline. An empty trace
        // still adds the tag line.
        string[] stackTraceMessageLines = stackTraceMessage.Split('\n');

        for (int i = 0; i < stackTraceMessageLines.Length; i++) {

            if (i == 0) {
                entries.Enqueue(stackTraceMessageLines[i]);
            } else {
                entries.Enqueue("\t\t\t\t\t" + stackTraceMessageLines[i]);
            }
        }

        // Trimming drops the oldest lines first, so it can split an older message from its stack
        // trace lines.
        while (entries.Count > MaxEntries) {
            entries.Dequeue();
        }

        if (logType == LogType.Exception || logType == LogType.Error) {
            return true;
        } else {
            return false;
        }
    }
}
