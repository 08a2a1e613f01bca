/*
 * Publishes Rich Presence to a locally running Discord client by speaking its IPC protocol over a
 * named pipe, with no SDK. Start, then Update every 30 unscaled seconds while disconnected, call
 * TryConnect, which probes the pipes on a thread-pool worker, sends the handshake and waits for
 * the reply before setting connected. SetPresence and ClearPresence store pending fields, and once
 * connected SendPresenceUpdate turns them into a SET_ACTIVITY frame. Any connect or send error
 * calls Disconnect, which lets the Update countdown try again.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Lightweight Discord Rich Presence integration.
/// No external SDK required - communicates with Discord IPC pipe directly.
/// </summary>
public class DiscordRPC : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; later copies remove their own component.
    /// </summary>
    public static DiscordRPC instance;

    /// <summary>
    /// Sent as client_id in the handshake frame.
    /// </summary>
    private const string APPLICATION_ID = "YOUR_DISCORD_APPLICATION_ID"; // Discord application ID
    /// <summary>
    /// Assigned on the worker thread once a pipe index connects, and set back to null by
    /// Disconnect.
    /// </summary>
    private NamedPipeClientStream pipe;
    private readonly object pipeLock = new object(); // the worker and the main thread share the pipe
    /// <summary>
    /// Becomes true only after the handshake reply is read; Update retries only while it is false,
    /// and sends are skipped while it is false.
    /// </summary>
    private bool connected = false;
    /// <summary>
    /// Incremented for each SET_ACTIVITY message and sent as its nonce string, so each request
    /// carries a distinct value.
    /// </summary>
    private int nonce = 0;
    /// <summary>
    /// Counts down in unscaled seconds, so retries keep running while Time.timeScale is 0.
    /// </summary>
    private float reconnectTimer = 0f;
    private const float RECONNECT_INTERVAL = 30f;

    // Pending presence update
    private string pendingState;
    private string pendingDetails;
    private string pendingLargeImage;
    private string pendingLargeText;
    /// <summary>
    /// Unix seconds taken in the first Awake and sent as timestamps.start in every update, so the
    /// elapsed time shown runs from launch, not from the last SetPresence.
    /// </summary>
    private long startTimestamp;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            startTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
        else
        {
            // Destroy(this) removes only this component, not its GameObject.
            Destroy(this);
        }
    }

    void Start()
    {
        reconnectTimer = RECONNECT_INTERVAL; // the first Update must not start a second connect
        TryConnect();
    }

    void Update()
    {
        if (!connected)
        {
            reconnectTimer -= Time.unscaledDeltaTime;
            if (reconnectTimer <= 0f)
            {
                reconnectTimer = RECONNECT_INTERVAL;
                TryConnect();
            }
        }
    }

    void OnDestroy()
    {
        Disconnect();
    }

    void OnApplicationQuit()
    {
        Disconnect();
    }

    /// <summary>
    /// Update Discord presence with new details.
    /// </summary>
    public void SetPresence(string details, string state = null, string largeImageKey = "icon", string largeImageText = "WeldeVio Workshop")
    {
        // A null argument keeps the previous value, so SetPresence(null, "x") changes only the
        // state line, but leaving out the last two arguments resets them to their defaults.
        pendingDetails = details ?? pendingDetails;
        pendingState = state ?? pendingState;
        pendingLargeImage = largeImageKey ?? pendingLargeImage;
        pendingLargeText = largeImageText ?? pendingLargeText;

        // While disconnected the values wait; TryConnect sends them after the handshake if details
        // is set.
        if (connected)
        {
            SendPresenceUpdate();
        }
    }

    /// <summary>
    /// Clear presence (show as idle).
    /// </summary>
    public void ClearPresence()
    {
        // The image fields are kept, so the next update still sends assets and the start
        // timestamp, just without details or state.
        pendingDetails = null;
        pendingState = null;
        if (connected)
        {
            SendPresenceUpdate();
        }
    }

    // === Connection ===

    private void TryConnect()
    {
        if (connected) return;
        // A null Settings object does not block connecting; only loaded settings with DiscordRP
        // off do.
        if (SettingsManager.Settings != null && !SettingsManager.Settings.DiscordRP) return;

        // The blocking connects (up to ten one-second timeouts) and the handshake read run on a
        // pool thread so the frame loop never waits on them.
        ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                // Discord uses named pipes: \\.\pipe\discord-ipc-0 through discord-ipc-9
                for (int i = 0; i < 10; i++)
                {
                    NamedPipeClientStream candidate = null;
                    try
                    {
                        string pipeName = $"discord-ipc-{i}";
                        candidate = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                        // Throws on timeout or when no server has that name; the catch disposes
                        // the candidate and moves to the next index.
                        candidate.Connect(1000); // 1 second timeout
                        pipe = candidate;
                        break;
                    }
                    catch { candidate?.Dispose(); /* try next */ }
                }

                // Reached when all ten indices failed.
                if (pipe == null || !pipe.IsConnected)
                {
                    return;
                }

                // Send handshake
                string handshake = $"{{\"v\":1,\"client_id\":\"{APPLICATION_ID}\"}}";
                WriteFrame(0, handshake); // 0 = HANDSHAKE opcode

                // Read response (ignore content, just need it to not fail)
                ReadFrame();

                // Set only after ReadFrame returns, so a failed read leaves connected false and
                // goes to the catch.
                connected = true;
                Debug.Log("[DiscordRPC] Connected to Discord");

                // Send initial presence
                if (pendingDetails != null)
                {
                    SendPresenceUpdate();
                }
            }
            catch (Exception e)
            {
                // Any exception here, including ReadFrame's IOException on a closed pipe,
                // disconnects so Update can try again later.
                Debug.Log($"[DiscordRPC] Connection failed: {e.Message}");
                Disconnect();
            }
        });
    }

    /// <summary>
    /// Takes pipeLock so a close cannot land in the middle of a WriteFrame; errors from Close or
    /// Dispose are swallowed and pipe is nulled either way.
    /// </summary>
    private void Disconnect()
    {
        lock (pipeLock)
        {
            if (pipe != null)
            {
                try
                {
                    if (pipe.IsConnected) pipe.Close();
                    pipe.Dispose();
                }
                catch { }
                pipe = null;
            }
            connected = false;
        }
    }

    // === Presence Update ===

    private void SendPresenceUpdate()
    {
        if (!connected || pipe == null) return;

        try
        {
            nonce++;
            var sb = new StringBuilder();
            // With details "Editing", no state, image "icon" and no text this builds
            // {"cmd":"SET_ACTIVITY","args":{"pid":P,"activity":{"details":"Editing","timestamps":{"start":T},"assets":{"large_image":"icon"}}},"nonce":"1"}.
            sb.Append("{\"cmd\":\"SET_ACTIVITY\",\"args\":{\"pid\":");
            sb.Append(Process.GetCurrentProcess().Id);
            sb.Append(",\"activity\":{");

            if (pendingDetails != null) sb.Append($"\"details\":\"{EscapeJson(pendingDetails)}\",");
            if (pendingState != null) sb.Append($"\"state\":\"{EscapeJson(pendingState)}\",");
            sb.Append($"\"timestamps\":{{\"start\":{startTimestamp}}},");
            sb.Append("\"assets\":{");
            if (pendingLargeImage != null) sb.Append($"\"large_image\":\"{EscapeJson(pendingLargeImage)}\"");
            // The comma is written only after large_image, so assets stays valid JSON when just
            // the text is set.
            if (pendingLargeText != null) sb.Append($"{(pendingLargeImage != null ? "," : "")}\"large_text\":\"{EscapeJson(pendingLargeText)}\"");
            sb.Append("}");

            sb.Append("}},\"nonce\":\"");
            sb.Append(nonce);
            sb.Append("\"}");

            WriteFrame(1, sb.ToString()); // 1 = FRAME opcode
        }
        catch (Exception e)
        {
            Debug.Log($"[DiscordRPC] Failed to send presence: {e.Message}");
            Disconnect();
        }
    }

    // === Frame IO ===

    private void WriteFrame(int opcode, string data)
    {
        // Each frame is an 8-byte header, opcode at offset 0 and payload length at offset 4, both
        // as BitConverter int32; a 60-byte payload with opcode 1 gives 01 00 00 00 3C 00 00 00 on
        // a little-endian machine.
        byte[] bytes = Encoding.UTF8.GetBytes(data);
        byte[] header = new byte[8];
        BitConverter.GetBytes(opcode).CopyTo(header, 0);
        BitConverter.GetBytes(bytes.Length).CopyTo(header, 4);
        lock (pipeLock) // one whole frame at a time, and no Disconnect in between
        {
            pipe.Write(header, 0, header.Length);
            pipe.Write(bytes, 0, bytes.Length);
            pipe.Flush();
        }
    }

    /// <summary>
    /// Loops until exactly 8 header bytes and then exactly length payload bytes arrive, because
    /// Read may return fewer; a Read of 0 means the pipe closed and becomes an IOException.
    /// </summary>
    private (int op, string data) ReadFrame()
    {
        byte[] header = new byte[8];
        int read = 0;
        while (read < 8)
        {
            int n = pipe.Read(header, read, 8 - read);
            if (n == 0) throw new System.IO.IOException("Pipe closed");
            read += n;
        }
        int opcode = BitConverter.ToInt32(header, 0);
        int length = BitConverter.ToInt32(header, 4);
        byte[] data = new byte[length];
        read = 0;
        while (read < length)
        {
            int n = pipe.Read(data, read, length - read);
            if (n == 0) throw new System.IO.IOException("Pipe closed");
            read += n;
        }
        return (opcode, Encoding.UTF8.GetString(data));
    }

    private static string EscapeJson(string s)
    {
        if (string.IsNullOrEmpty(s)) return "";
        // Backslashes are doubled first so the ones added for quotes and newlines are not doubled
        // again; null or empty input gives "".
        return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r");
    }
}
