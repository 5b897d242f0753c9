using Bentley.MstnPlatformNET;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.Services.Core.PW;
using System;
using System.Diagnostics.Eventing.Reader;
using Bentley.DgnPlatformNET;

namespace PW_ZALLERA
{
    /// <summary>
    /// The Add-in AddIn Class that contains the Run method
    /// </summary>
    [AddIn(MdlTaskID = "PW_ZALLERA")]
    public sealed class PW_ZALLERA : AddIn
    {
        public const string COPYRIGHT = "Example Software, Example Consulting 2023";
        private static PW_ZALLERA addin;
        private PW_ZALLERA(IntPtr mdlDesc) : base(mdlDesc)
        {
            addin = this;
        }

        /// <summary>
        /// Decides once at load whether the session came from ProjectWise and logs in here only
        /// when it did not.
        /// </summary>
        protected override int Run(String[] commandLine)
        {
            // Check if started from ProjectWise or MS
            if (!DgnHelper.IsCfgVariableDefined("PW_WORKDIR"))  // PW_WORKDIR is only defined if started from ProjectWise
            {
                PWUtils.IsStartedFromPW = false;
                Keyins.Login("");
            }
            else
                PWUtils.IsStartedFromPW = true;

            // Project variables are reinitialized after every create or open, so they follow the
            // current design file.
            NewDesignFileEvent += SetPWVarsCE_NewDesignFileEvent;
            return 0;
        }

        internal static PW_ZALLERA Instance()
        {
            return addin;
        }

        // Instantiates the variables when the MicroStation task is opened
        internal static void SetPWVarsCE_NewDesignFileEvent(AddIn sender, AddIn.NewDesignFileEventArgs eventArgs)
        {
            if (eventArgs.WhenCode == AddIn.NewDesignFileEventArgs.When.AfterCreateOrOpen)
            {               
                ProjectWiseConfig.InitializeVariables();
            }            
        }
    }
}
