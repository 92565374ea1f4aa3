namespace FTPOverHttpServer.Properties
{
    /// <summary>
    ///     Provides properties and methods within the program settings.
    /// </summary>
    /// <seealso cref="System.Configuration.ApplicationSettingsBase" />
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        ///     The default instance.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        ///     Gets the default instance.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        ///     Gets the port the server listens on.
        /// </summary>
        /// <value>
        ///     The listen port.
        /// </value>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("80")]
        public ushort ListenPort
        {
            get
            {
                return ((ushort)(this["ListenPort"]));
            }
        }

        /// <summary>
        ///     Gets the FTP Server URI.
        /// </summary>
        /// <value>
        ///     The URI.
        /// </value>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ftp://localhost")]
        public string FtpServerURI
        {
            get
            {
                return ((string)(this["FtpServerURI"]));
            }
        }

        /// <summary>
        ///     Gets the Path to serve from.
        /// </summary>
        /// <value>
        ///     The path.
        /// </value>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ftp")]
        public string Path
        {
            get
            {
                return ((string)(this["Path"]));
            }
        }

        /// <summary>
        ///     Gets if the FTP Server will be tested at start up.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [test FTP]; otherwise, <c>false</c>.
        /// </value>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TestFTP
        {
            get
            {
                return ((bool)(this["TestFTP"]));
            }
        }

        /// <summary>
        ///     Gets the username to test the FTP Server with.
        /// </summary>
        /// <value>
        ///     The name of the test user.
        /// </value>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TestUsername
        {
            get
            {
                return ((string)(this["TestUsername"]));
            }
        }

        /// <summary>
        ///     Gets the password to test the FTP Server with.
        /// </summary>
        /// <value>
        ///     The test password.
        /// </value>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TestPassword
        {
            get
            {
                return ((string)(this["TestPassword"]));
            }
        }
    }
}
