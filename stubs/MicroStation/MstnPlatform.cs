// Part of the MicroStation stand-in: Bentley.MstnPlatformNET (add-in base class, session, message center),
// its InteropServices (the COM application) and WinForms (the Adapter form base) namespaces.
using System;
using System.Text.RegularExpressions;
using Bentley.DgnPlatformNET;
using UStation;

namespace Bentley.MstnPlatformNET
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
    }

    /// <summary>The host creates the add-in through its IntPtr constructor and calls Run.</summary>
    public abstract class AddIn
    {
        public delegate void NewDesignFileEventHandler(AddIn sender, NewDesignFileEventArgs eventArgs);

        public class NewDesignFileEventArgs : EventArgs
        {
            public enum When
            {
                AfterCreateOrOpen,
            }

            internal NewDesignFileEventArgs(When whenCode)
            {
                WhenCode = whenCode;
            }

            public When WhenCode { get; private set; }
        }

        public event NewDesignFileEventHandler NewDesignFileEvent;

        /// <summary>
        /// The descriptor handle is ignored and nothing is stored, whereas MicroStation's AddIn
        /// keeps the descriptor it is given.
        /// </summary>
        protected AddIn(IntPtr mdlDesc)
        {
        }

        protected abstract int Run(string[] commandLine);

        internal int Load(string[] commandLine)
        {
            return Run(commandLine);
        }

        internal void RaiseNewDesignFile(NewDesignFileEventArgs.When whenCode)
        {
            if (NewDesignFileEvent != null)
                NewDesignFileEvent(this, new NewDesignFileEventArgs(whenCode));
        }
    }

    public enum MessageType
    {
        Error,
        Debug,
    }

    public enum MessageAlert
    {
        None,
    }

    public sealed class MessageCenter
    {
        static readonly MessageCenter instance = new MessageCenter();

        MessageCenter()
        {
        }

        public static MessageCenter Instance { get { return instance; } }

        public void ShowMessage(MessageType messageType, string brief, string detailed, MessageAlert alert)
        {
            Host.Message(messageType.ToString(), brief, detailed);
        }

        public void ShowErrorMessage(string brief, string detailed, bool alert)
        {
            // The alert flag is ignored, so this only passes the text on as an "Error" message;
            // MicroStation also opens an alert box when alert is true.
            Host.Message("Error", brief, detailed);
        }
    }

    public sealed class Session
    {
        static readonly Session instance = new Session();

        Session()
        {
        }

        public static Session Instance { get { return instance; } }

        public DgnModel GetActiveDgnModel()
        {
            return Host.ActiveModel.Dgn;
        }

        public DgnFile GetActiveDgnFile()
        {
            return Host.ActiveDesign.Dgn;
        }

        /// <summary>Runs a key-in as the host's key-in field does.</summary>
        public void Keyin(string keyin)
        {
            Host.Keyin(keyin);
        }

        /// <summary>Replaces each $(NAME) by the variable's value ("" when undefined).</summary>
        public static string ExpandEmbeddedVariables(string text)
        {
            return Regex.Replace(text, @"\$\(([^)]*)\)", m => ConfigurationManager.GetVariable(m.Groups[1].Value));
        }

        public static Viewport GetActiveViewport()
        {
            // A fresh Viewport is made on every call, even when no view is open; MicroStation
            // returns the viewport of the active view, or null when there is none.
            return new Viewport();
        }
    }
}

namespace Bentley.MstnPlatformNET.InteropServices
{
    public static class Utilities
    {
        public static Bentley.Interop.MicroStationDGN.Application ComApp { get { return Host.App; } }
    }
}

namespace Bentley.MstnPlatformNET.WinForms
{
    public class Adapter : System.Windows.Forms.Form
    {
        AddIn addIn;

        /// <summary>Only remembers the add-in that owns the form.</summary>
        public void AttachAsTopLevelForm(AddIn addIn, bool flag)
        {
            this.addIn = addIn;
        }
    }
}
