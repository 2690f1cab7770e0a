// Stand-in for the host program's services: serialization, encryption, logging, resources, time zones,
// pause and resume, and the options the host keeps.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using TZConvert = global::TimeZoneConverter.TZConvert;

namespace Talnelio.Common.EcmExporter
{
    public interface ICustomOptions
    {
        string GetPasswordFreeCustomOptions();
    }

    public interface ICustomOptionsParser
    {
        object GetCustomOptions(XmlNode node);
    }

    public static class Utils
    {
        // The host's own key for stored passwords: AES-256 with a fresh IV in front of each cipher text.
        static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Talnelio.Common.EcmExporter.Utils"));

        public static string SerializeToXml(object value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static object DeserializeFromXml(string xml, Type type)
        {
            using (var reader = new StringReader(xml))
                return new XmlSerializer(type).Deserialize(reader);
        }

        public static string EncryptString(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        public static string DecryptString(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = data.Take(16).ToArray();
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
            }
        }
    }

    public enum LogLevel
    {
        ERROR, Error, Warning, Info, Trace, Debug
    }

    /// <summary>
    /// Writes each line to standard error: level, source, message and any exception passed among the arguments.
    /// </summary>
    public static class Log
    {
        public static void WriteLine(LogLevel level, object source, string format, params object[] args)
        {
            string exception = string.Concat(args.OfType<Exception>().Select(e => " | " + e.Message));
            Console.Error.WriteLine("[{0}] {1}: {2}{3}", level, source as string ?? source.GetType().Name, Format(format, args), exception);
        }

        public static void WriteLine(object source, string message, Exception exception)
        {
            WriteLine(LogLevel.Error, source, message, exception);
        }

        internal static string Format(string format, object[] args)
        {
            try
            {
                return args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                return format;
            }
        }
    }

    public static class EmbeddedResourcesManager
    {
        public static Stream GetStream(Type type, string name)
        {
            return type.Assembly.GetManifestResourceStream(type, name);
        }

        public static Bitmap GetBitmap(Type type, string name)
        {
            return new Bitmap(GetStream(type, name + ".bmp"));
        }
    }

    public class ZoneStandardMap
    {
        public string WindowsTimeZone { get; set; }
        public string IANATimeZone { get; set; }
    }

    /// <summary>
    /// The Windows to IANA map comes from the TimeZoneConverter package; dates are read in the selected zone.
    /// </summary>
    public static class TimeZoneConverter
    {
        public static readonly ZoneStandardMap[] ZoneStandardMaps = TZConvert.KnownWindowsTimeZoneIds
            .Select(id => new ZoneStandardMap { WindowsTimeZone = id, IANATimeZone = TZConvert.WindowsToIana(id) }).ToArray();

        public static string SelectedStandardTimeZone { get; set; } = "UTC";

        public static DateTime ConvertToUtc(DateTime date)
        {
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(date, DateTimeKind.Unspecified), TZConvert.GetTimeZoneInfo(SelectedStandardTimeZone));
        }
    }

    public delegate void PauseAndResumeDelegate();

    /// <summary>
    /// Pausing resets the event the host handed in (or the own one), and WaitOne blocks until it is set again.
    /// </summary>
    public class PauseAndResume
    {
        ManualResetEvent _mre = new ManualResetEvent(true);

        public void SetMRE(ManualResetEvent mre)
        {
            _mre = mre;
        }

        public void PauseAll()
        {
            _mre.Reset();
        }

        public void ResumeAll()
        {
            _mre.Set();
        }

        public void WaitOne()
        {
            _mre.WaitOne();
        }
    }

    public class ProgressStatusIndicator
    {
        volatile bool _paused;

        public bool PausedSignaled => _paused;

        public void SignalPause()
        {
            _paused = true;
        }

        public void SignalResume()
        {
            _paused = false;
        }
    }

    /// <summary>
    /// The host's global auto-pause settings, kept for the run.
    /// </summary>
    public static class Options
    {
        public static string OptionExporterOptionPause { get; set; } = "10:00";
        public static string OptionExporterOptionResume { get; set; } = "17:00";
        public static bool OptionExportOptionUseAutoPauseAndResume { get; set; }
    }
}
