// Stand-in for the Unity engine (UnityEngine.Input, KeyCode, Cursor, Screen, SystemInfo, QualitySettings, Gizmos,
// GUI, GUILayout, ScreenCapture, Caching, WWW, WWWForm, Ping): no devices; reads no keys, draws nothing, sends nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263,
        Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269,
        KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        F13 = 294, F14 = 295, F15 = 296,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
        JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333, JoystickButton4 = 334,
        JoystickButton5 = 335, JoystickButton6 = 336, JoystickButton7 = 337, JoystickButton8 = 338, JoystickButton9 = 339,
    }

    // No keyboard, mouse or pad is read: nothing is ever pressed.
    public static class Input
    {
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        /// <summary>
        /// Unity reports the pointer's pixel position here, but this stub always gives the origin,
        /// so any code that projects or raycasts from the mouse only ever sees the bottom-left
        /// corner.
        /// </summary>
        public static Vector3 mousePosition => Vector3.zero;
        public static Vector2 mouseScrollDelta => Vector2.zero;
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    // One 1920x1080 display at 60 Hz; SetResolution takes effect at once.
    public static class Screen
    {
        static readonly Resolution[] modes = Modes();
        static Resolution[] Modes()
        {
            var list = new List<Resolution>();
            foreach (var (w, h) in new[] { (1280, 720), (1366, 768), (1600, 900), (1920, 1080) })
                list.Add(new Resolution { width = w, height = h, refreshRate = 60 });
            return list.ToArray();
        }
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Resolution[] resolutions => (Resolution[])modes.Clone();
        public static Resolution currentResolution => fullScreen ? new Resolution { width = width, height = height, refreshRate = 60 } : modes[modes.Length - 1];
        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);
        /// <summary>
        /// The preferred refresh rate is ignored, so currentResolution still reports 60 Hz. Unity
        /// applies the switch only once the current frame ends, while this stub changes width and
        /// height at once.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = Math.Max(1, width);
            Screen.height = Math.Max(1, height);
            fullScreen = fullscreen;
        }
    }

    // The machine as the game is told it: a plain PC without a graphics device.
    public static class SystemInfo
    {
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorFrequency => 0;
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static bool graphicsMultiThreaded => false;
        public static int graphicsMemorySize => 0;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "";
        public static string graphicsDeviceVersion => "";
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        public static int graphicsShaderLevel => 50;
        public static bool supports2DArrayTextures => true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static float shadowDistance { get; set; } = 150f;
        public static int masterTextureLimit { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text) { }
    }

    public static class GUILayout
    {
        /// <summary>
        /// Unity returns true in the frame the button is clicked, but this stub never does, so no
        /// code behind a button runs.
        /// </summary>
        public static bool Button(string text) => false;
        public static void Label(string text) { }
        public static void Space(float pixels) { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
    }

    // Nothing is drawn, so a capture is a black frame of the screen's size.
    public static class ScreenCapture
    {
        /// <summary>
        /// Unity takes the shot once the frame has been rendered, but this stub writes the PNG
        /// within the call. A failing write, such as a bad path, therefore throws here at the call
        /// site.
        /// </summary>
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        public static void CaptureScreenshot(string filename, int superSize)
        {
            Texture2D tex = CaptureScreenshotAsTexture(superSize);
            System.IO.File.WriteAllBytes(filename, tex.EncodeToPNG());
        }
        public static Texture2D CaptureScreenshotAsTexture() => CaptureScreenshotAsTexture(1);
        public static Texture2D CaptureScreenshotAsTexture(int superSize)
        {
            int s = Math.Max(1, superSize);
            var tex = new Texture2D(Screen.width * s, Screen.height * s, TextureFormat.RGB24, false);
            Color32[] px = tex.GetPixels32();
            for (int i = 0; i < px.Length; i++) px[i] = new Color32(0, 0, 0, 255);
            tex.SetPixels32(px);
            tex.Apply();
            return tex;
        }
    }

    public static class Caching
    {
        public static bool ready => true;
    }

    // No request leaves the machine: a WWW finishes at once with an error and no data.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url) { this.url = url; }
        public WWW(string url, WWWForm form) { this.url = url; }
        public string url { get; }
        public bool isDone => true;
        public override bool keepWaiting => false;
        public float uploadProgress => 1f;
        /// <summary>
        /// In Unity, error is null when a request succeeds; here it is never null. Code that checks
        /// for a null error always takes its failure path.
        /// </summary>
        public string error => "Network access is not available";
        public string text => "";
        public byte[] bytes => Array.Empty<byte>();
        public void LoadImageIntoTexture(Texture2D tex) { }
        public void Dispose() { }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, object>> fields = new List<KeyValuePair<string, object>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, object>(fieldName, value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) => fields.Add(new KeyValuePair<string, object>(fieldName, contents));
    }

    // Pings no host: it finishes at once with no answer (time -1).
    public sealed class Ping
    {
        public Ping(string address) { ip = address; }
        public string ip { get; }
        public bool isDone => true;
        public int time => -1;
        public void DestroyPing() { }
    }
}
