// Stand-in for the desktop client: translation, error reporting, password encryption and the
// small shared helpers that plug-ins call. Not the real client.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Input;
using Oblatix.CyveTor.Shared.Plugins;

namespace Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager
{
    public partial class PluginContext
    {
        public Version PluginVersion { get; set; }

        /// <summary>The application data folder, the same as DataDirectory.</summary>
        public string AppDataManager => DataDirectory;

        public PluginSource TypeContainer => new PluginSource(this);
    }
}

namespace Oblatix.CyveTor.Common
{
    public partial interface ITranslator
    {
        string Translate(string key);
    }

    /// <summary>The stand-in has no translations: a key reads as itself.</summary>
    public partial class Translator : ITranslator
    {
        public string Translate(string key) => key;
    }

    public static partial class ErrorReporter
    {
        public static void Report(Exception exception, object context) => Console.Error.WriteLine(exception);
    }

    public static partial class Debug
    {
        public static void WriteException(Exception exception) => System.Diagnostics.Trace.WriteLine(exception);
    }

    public partial class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private bool isEnabled = true;

        public DelegateCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled
        {
            get => isEnabled;
            set { isEnabled = value; CanExecuteChanged?.Invoke(this, EventArgs.Empty); }
        }

        public bool CanExecute(object parameter) => IsEnabled;

        public void Execute(object parameter) => execute();
    }
}

namespace Oblatix.CyveTor.Common.Localization
{
    public static partial class Loc
    {
        public static ITranslator Translator { get; set; } = new Translator();

        public static string Translate(ITranslator translator, string key) => (translator ?? Translator).Translate(key);

        public static string Translate(string key) => Translator.Translate(key);
    }
}

namespace Oblatix.CyveTor.Common.Servers.Repositories
{
    public partial interface IPasswordEncryptor
    {
        string Encrypt(string password);
        string Decrypt(string encryptedPassword);
    }

    /// <summary>Encrypts for the current user with the platform's data protection.</summary>
    public partial class PasswordEncryptor : IPasswordEncryptor
    {
        public string Encrypt(string password) =>
            password == null ? null : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));

        public string Decrypt(string encryptedPassword) =>
            encryptedPassword == null ? null : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(encryptedPassword), null, DataProtectionScope.CurrentUser));
    }
}

namespace Oblatix.CyveTor.Shared
{
    public static partial class Clock
    {
        public static DateTimeOffset Now => DateTimeOffset.Now;
    }

    public static partial class ColorFactory
    {
        public static int FromRgb(int red, int green, int blue) => unchecked((int)0xFF000000) | red << 16 | green << 8 | blue;
    }
}

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static partial class EnumerableHelper
    {
        public static void Each<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
