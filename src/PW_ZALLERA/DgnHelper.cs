/*
 * Wraps everyday MicroStation work in static helpers: converting between master units and UORs,
 * reading and defining configuration variables, creating normal and sheet models, attaching a
 * model as a reference, and listing models, line styles and text styles. Most helpers read the
 * session's active file or model each time they run, so results follow whichever model is active
 * at call time. Model creation and attachment catch exceptions and report them through
 * ShowMessage, which every error path here uses. CreateSheetModel and AttachModel convert
 * master-unit input with the active model's scale, so the intended model should be active first.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using Element = Bentley.DgnPlatformNET.Elements.Element;
using SheetDefinition = Bentley.DgnPlatformNET.SheetDefinition;
using UnitDefinition = Bentley.DgnPlatformNET.UnitDefinition;

namespace PW_ZALLERA
{
  public static class DgnHelper
  {
      #region Native Methods
      /// <summary>
      /// Cdecl P/Invoke into ustation.dll that redraws one view by number; RedrawView calls it.
      /// </summary>
      [System.Runtime.InteropServices.DllImport("ustation.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "mdlView_updateSingle", SetLastError = true,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
      extern private static uint mdlView_updateSingle(int viewNumber);

      /// <summary>
      /// Cdecl P/Invoke into ustation.dll that takes a native model reference pointer and returns a
      /// StatusInt.
      /// </summary>
      [System.Runtime.InteropServices.DllImport("ustation.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "mdlModelRef_activateAndDisplay", SetLastError = false, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
      internal static extern StatusInt mdlModelRef_activateAndDisplay(IntPtr newModelRef);
      #endregion

      #region Coordinate transformations
      /// <summary>
      /// Scales by UorPerMaster, then shifts by the global origin X. With 10000 UOR per master unit
      /// and origin X 5000, an input of 2.5 gives 2.5 * 10000 + 5000 = 30000.
      /// </summary>
      public static double MU2UOR_X(double mux)
      {
          double uorPerMaster = Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster;
          double globalOrigin = DgnHelper.GetActiveModel().GetModelInfo().GlobalOrigin.X;
          return (mux * uorPerMaster) + globalOrigin;
      }
      public static double MU2UOR_Y(double muy)
      {
          double uorPerMaster = DgnHelper.GetActiveModel().GetModelInfo().UorPerMaster;
          double globalOrigin = DgnHelper.GetActiveModel().GetModelInfo().GlobalOrigin.Y;
          return (muy * uorPerMaster) + globalOrigin;
      }
      /// <summary>
      /// Scale only, with no origin shift, so it suits lengths and sizes rather than positions.
      /// </summary>
      public static double MU2UOR(double mu)
      {
          double uorPerMaster = DgnHelper.GetActiveModel().GetModelInfo().UorPerMaster;
          return mu * uorPerMaster;
      }
       /// <summary>
       /// X and Y get the global origin offset, but Z is only scaled; ToUor differs here because it
       /// also adds the origin Z.
       /// </summary>
       public static DPoint3d MU2UOR(DPoint3d muPnt)
       {
           DPoint3d uorPnt = new DPoint3d(MU2UOR_X(muPnt.X), MU2UOR_Y(muPnt.Y), MU2UOR(muPnt.Z));
           return uorPnt;
       }
      /// <summary>
      /// Builds a scale-plus-translation transform from the given model's info and applies it in
      /// place; a null element is ignored. With useGlobalOrigin false, only the scale is applied.
      /// </summary>
      public static void MU2UOR(ref Element ele, DgnModel model, bool useGlobalOrigin = true)
      {
          if (ele == null)
              return;

          ModelInfo info = model.GetModelInfo();
          double factor = info.UorPerMaster;
          DPoint3d base_ = info.GlobalOrigin;
          if (!useGlobalOrigin)
              base_ = new DPoint3d(0, 0, 0);

          // this gives scale 10 when UUMASTER is 10 UOR/Meter !!!
          DTransform3d matrix = new DTransform3d(factor, 0, 0, base_.X,
                                                 0, factor, 0, base_.Y,
                                                 0, 0, factor, base_.Z);
          TransformInfo ti = new TransformInfo(matrix);

          ele.ApplyTransform(ti);
      }
      /// <summary>
      /// Rescales a point by the ratio of active to reference UORs per master unit, then subtracts
      /// the reference global origin divided by the reference UORs. For ratio 10000/1000, X 3 and
      /// origin X 500, X becomes 3 * 10 - 500 / 1000 = 29.5. Z passes through unchanged.
      /// </summary>
      public static Point3d RefPointToActive(ModelReference refModel, Point3d refPoint)
      {
          Point3d inputPoint = refPoint;
          double uorRefModel = refModel.UORsPerMasterUnit;
          double uorActiveModel = Utilities.ComApp.ActiveModelReference.UORsPerMasterUnit;

          inputPoint.X = (inputPoint.X * (uorActiveModel / uorRefModel)) - (refModel.GlobalOrigin.X / uorRefModel);
          inputPoint.Y = (inputPoint.Y * (uorActiveModel / uorRefModel)) - (refModel.GlobalOrigin.Y / uorRefModel);
          return inputPoint;
      }
      /// <summary>
      /// Reverses MU2UOR(ref Element): it builds the same scale-plus-origin transform and applies
      /// its inverse.
      /// </summary>
      public static void UOR2MU(ref Element ele, DgnModel model, bool useGlobalOrigin = true)
      {
          if (ele == null)
              return;

        ModelInfo info = model.GetModelInfo();
          double factor = info.UorPerMaster;
          DPoint3d base_ = info.GlobalOrigin;
          if (!useGlobalOrigin)
              base_ = new DPoint3d(0, 0, 0);

          DTransform3d matrix = new DTransform3d(factor, 0 , 0, base_.X,
                                                 0, factor, 0, base_.Y,
                                                 0, 0, factor, base_.Z);
          DTransform3d matrixInvert;
          matrix.TryInvert(out matrixInvert);
          TransformInfo ti = new TransformInfo(matrixInvert);
          ele.ApplyTransform(ti);
      }
      /// <summary>
      /// Inverse of MU2UOR_X: with origin X 5000 and 10000 UOR per master unit, 30000 gives (30000
      /// - 5000) / 10000 = 2.5.
      /// </summary>
      public static double UOR2MU_X(double uorx)
      {
          double uorPerMaster = Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster;
          double globalOrigin = Session.Instance.GetActiveDgnModel().GetModelInfo().GlobalOrigin.X;
          return (uorx - globalOrigin) / uorPerMaster;
      }
      public static double UOR2MU_Y(double uory)
      {
          double uorPerMaster = Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster;
          double globalOrigin = Session.Instance.GetActiveDgnModel().GetModelInfo().GlobalOrigin.Y;
          return (uory - globalOrigin) / uorPerMaster;
      }
      public static double UOR2MU(double uor)
      {
          double uorPerMaster = Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster;
          return uor / uorPerMaster;
      }
       /// <summary>
       /// Mirrors MU2UOR(DPoint3d), so Z is only divided by the factor and no origin Z is removed.
       /// </summary>
       public static DPoint3d UOR2MU(DPoint3d uorPnt)
       {
           DPoint3d muPnt = new DPoint3d( UOR2MU_X(uorPnt.X), UOR2MU_Y(uorPnt.Y),UOR2MU(uorPnt.Z));
           return muPnt;
       }
      /// <summary>
      /// Reads the model info once and removes the global origin on all three axes before dividing
      /// by UorPerMaster.
      /// </summary>
      public static DPoint3d FromUor(DPoint3d p)
      {
          DgnModel model = GetActiveModel();
          ModelInfo info = model.GetModelInfo();
          double factor = info.UorPerMaster;
          DPoint3d np = info.GlobalOrigin;
          return new DPoint3d(
            (p.X - np.X) / factor,
            (p.Y - np.Y) / factor,
            (p.Z - np.Z) / factor);
      }
      /// <summary>
      /// Multiplies each axis by UorPerMaster, then adds the global origin on all three axes, so
      /// FromUor(ToUor(p)) returns p.
      /// </summary>
      public static DPoint3d ToUor(DPoint3d p)
      {
          DgnModel model = GetActiveModel();
          ModelInfo info = model.GetModelInfo();
          double factor = info.UorPerMaster;
          DPoint3d np = info.GlobalOrigin;
          return new DPoint3d(
            p.X * factor + np.X,
            p.Y * factor + np.Y,
            p.Z * factor + np.Z);
      }
      public static double DegreesToRadians(double deg)
      {
          return Angle.DegreesToRadians(deg);
      }
      public static double RadiansToDegrees(double rad)
      {
          return Angle.RadiansToDegrees(rad);
      }
      #endregion
      #region Wrapping up config variables;make processing easier

      public static bool IsCfgVariableDefined(string var)
      {
          return ConfigurationManager.IsVariableDefined(var);
      }
      /// <summary>
      /// When expandVariable is true, the argument is a text containing embedded variables, and the
      /// session expands it; otherwise it is a variable name looked up in the configuration.
      /// </summary>
      public static string GetCfgVariable(string var, bool expandVariable = false)
      {
          if (expandVariable)
          {
              return Session.ExpandEmbeddedVariables(var);
          }
          else
          {
              return ConfigurationManager.GetVariable(var);
          }
      }
      /// <summary>
      /// A null or empty name is ignored, and the value is defined as given.
      /// </summary>
      public static void AddConfigurationVariable(string cfgVariable, string value, bool addToConfig = false)
      {
          if (cfgVariable != null && cfgVariable.Length > 0)
          {
              ConfigurationManager.DefineVariable(cfgVariable, value);

          }
      }


      #endregion
      /// <summary>
      /// Returns only the file name and extension of the active design file, with no directory.
      /// </summary>
      public static string GetDesignFilename()
      {
          return System.IO.Path.GetFileName(Session.Instance.GetActiveDgnFile().GetFileName());
      }
      public static DgnFile GetActiveDesignFile()
      {
          return Session.Instance.GetActiveDgnFile();
      }
      public static DgnModel GetActiveModel()
      {
          return Session.Instance.GetActiveDgnModel();
      }
      /// <summary>
      /// Sends a REFERENCE EXCHANGE key-in for the name, followed by a data point key-in; the
      /// result is true whatever the key-in does.
      /// </summary>
      public static bool OpenModel(string modelName)
      {
          RunKeyinCommand("REFERENCE EXCHANGE " + modelName + ";point ab");
          return true;
      }
      /// <summary>
      /// Creates a Normal model whose 2D/3D mode and seed follow the active model. An existing
      /// non-default model is deleted and recreated when replaceExistingModel is set. Otherwise,
      /// or if the name belongs to the default model, nothing is done and false is returned.
      /// </summary>
      public static bool CreateModel(string modelName, bool replaceExistingModel = true)
      {
          // Stays false unless a model is created and its changes are processed.
          bool noErr = false;
          DgnModel ExistingModel = null;
          DgnModelStatus mStat;
          bool use3DModels = true;

          try
          {

              // The active model sets both the 2D/3D mode and the seed passed to CreateNewModel.
              use3DModels = DgnHelper.GetActiveModel().Is3d;
              ExistingModel = ModelExists(modelName);
              DgnFile file = Session.Instance.GetActiveDgnFile();
              if (ExistingModel == null)
              {
                  file.CreateNewModel(out mStat, modelName, DgnModelType.Normal, use3DModels, DgnHelper.GetActiveModel());
                  if (mStat == DgnModelStatus.Success)
                  {
                      // Changes are processed after each create or delete so that the file
                      // reflects the new model list before anything else runs.
                      file.ProcessChanges(DgnSaveReason.DgnHandlerOther);
                      noErr = true;
                  }
                  else
                      DgnHelper.ShowMessage(OutputMessagePriority.Error, "CreateModel: Cannot create output model");
              }
              else
              {
                  // The default model is never deleted. When it matches, or replacement is off,
                  // the method falls through and returns false; a failed delete also returns
                  // false, with no message.
                  if (replaceExistingModel && !ExistingModel.IsDefault)
                  {
                      // delete it
                      if (file.DeleteModel(ExistingModel) == StatusInt.Success)
                      {
                          file.ProcessChanges(DgnSaveReason.DgnHandlerOther);

                          // and create new one
                          file.CreateNewModel(out mStat, modelName, DgnModelType.Normal, use3DModels, DgnHelper.GetActiveModel());
                          if (mStat == DgnModelStatus.Success)
                          {
                              file.ProcessChanges(DgnSaveReason.DgnHandlerOther);
                              noErr = true;
                          }
                          else
                              DgnHelper.ShowMessage(OutputMessagePriority.Error, "CreateModel: Cannot create output model");
                      }
                  }
              }
          }
          catch (System.Exception ex)
          {
              DgnHelper.ShowMessage(OutputMessagePriority.Error, "CreateModel: " + ex.Message);
          }
          return noErr;

      }
      /// <summary>
      /// paperSize is in master units and is converted with the active model's factor. Returns the
      /// existing model unchanged when the name belongs to the default model or replaceExistingModel
      /// is not set, and null when creation fails.
      /// </summary>
      public static DgnModel CreateSheetModel(string modelName, string formatName, DRange2d paperSize, double scale, bool replaceExistingModel = true)
      {
          DgnModel newModel = null;
          DgnModelStatus dmStatus;
          // The paper size is converted with the active model's factor before any model is
          // created, so a different active model changes the sheet size.
          double paperSizeX = DgnHelper.MU2UOR(paperSize.XSize);
          double paperSizeY = DgnHelper.MU2UOR(paperSize.YSize);
          try
          {
              newModel = ModelExists(modelName);
              DgnFile file = Session.Instance.GetActiveDgnFile();
              if (newModel == null)
              {
                  // Sheet models are created 2D with no seed model.
                  newModel = file.CreateNewModel(out dmStatus, modelName, DgnModelType.Sheet, false, null);
                  if (dmStatus == DgnModelStatus.Success)
                  {
                      ModelInfo info = newModel.GetModelInfo();

                      SheetDefinition sd = info.GetSheetDefinition();
                      sd.FormName = formatName;
                      sd.PlotScaleFactor = 1.0;
                      sd.SetSize(paperSizeX, paperSizeY);
                      // The size was converted to UORs above; the sheet units are then set to
                      // Meter by name.
                      sd.SetUnits(UnitDefinition.GetByName("Meter", true));
                      info.Description = "DRANOTRO Sheet";
                      info.AnnotationScaleFactor = scale;
                      info.SetSheetDefinition(sd);

                      // The updated info is written back to the model before its view group is
                      // created and written to the file.
                      newModel.SetModelInfo(info);
                      // Adds a view group named after the model, then finds it by that same name
                      // to write it immediately.
                      file.GetViewGroups().Add(new ViewGroup(newModel, false, newModel.ModelName, true));
                      file.GetViewGroups().FindByName(newModel.ModelName).WriteImmediatelyToFile();
                      file.ProcessChanges(DgnSaveReason.UpdatingData);
                      DgnHelper.ShowMessage(OutputMessagePriority.Debug, "CreateModel: Sheetmodel " + modelName + " created");
                  }
                  else
                      DgnHelper.ShowMessage(OutputMessagePriority.Error, "CreateModel: Cannot create sheet model: " + modelName);

              }
              else
              {
                  if (replaceExistingModel && !newModel.IsDefault)
                  {
                      // delete it
                      if (file.DeleteModel(newModel) == StatusInt.Success)
                      {
                          DgnHelper.ShowMessage(OutputMessagePriority.Debug, "CreateModel: Existing sheetmodel " + modelName + " deleted");
                          file.ProcessChanges(DgnSaveReason.UpdatingData);
                          // After a successful delete, the method calls itself with the same
                          // arguments. That call no longer finds the name, so it takes the
                          // creation branch and returns the new model or null.
                          newModel = CreateSheetModel(modelName, formatName, paperSize, scale, replaceExistingModel);
                      }
                      else
                          DgnHelper.ShowMessage(OutputMessagePriority.Error, "CreateModel: Cannot delete existing sheetmodel " + modelName);
                  }
              }
          }
          catch (System.Exception ex)
          {
              DgnHelper.ShowMessage(OutputMessagePriority.Error, "CreateModel: " + ex.Message);
          }
          return newModel;
      }

      /// <summary>
      /// Collects names of Normal models only, in index order, so sheet and other model types are
      /// left out.
      /// </summary>
      public static ArrayList GetModelList()
      {
          // save model names as shown in popup
          ArrayList modelNames = new ArrayList();

          ModelIndexCollection modelsindex = Session.Instance.GetActiveDgnFile().GetModelIndexCollection();

          foreach (ModelIndex mi in modelsindex)
          {
              if (mi.ModelType == DgnModelType.Normal)
              {
                  modelNames.Add(mi.Name);
              }
          }
          return modelNames;
      }

      /// <summary>
      /// Returns null when the name is unknown, when the ID is found but no loaded model matches,
      /// or when any exception is raised.
      /// </summary>
      public static DgnModel ModelExists(string modelName)
      {
          DgnModel model = null;
          try
          {
              ModelId mID = Session.Instance.GetActiveDgnFile().FindModelIdByName(modelName);

              // A negative ModelId is treated as "no such model".
              if (mID >= 0)
              {
                  model = Session.Instance.GetActiveDgnFile().FindLoadedModelById(mID);
              }

              return model;
          }
          catch
          {
              return null;
          }
      }
      #region Mastermodel needs Attachments
      /// <summary>
      /// Searches the given model, or the active model when none is given. The comparison ignores
      /// case, and the first match wins.
      /// </summary>
      public static DgnAttachment GetAttachmentFromLogical(string logicalName, DgnModel model = null)
      {
          // Null falls back to the active model.
          model = model ?? Session.Instance.GetActiveDgnModel();

          foreach (DgnAttachment attach in model.GetDgnAttachments())
          {
              if (attach.LogicalName.Equals(logicalName, StringComparison.CurrentCultureIgnoreCase))
              {
                  return attach;
              }
          }

          return null;
      }

      /// <summary>
      /// Attaches another model of the active design file to baseModel. Any earlier attachment with
      /// the fixed logical name "Drawings" is removed first, so each call leaves one such
      /// attachment.
      /// </summary>
      public static bool AttachModel(DgnModel baseModel, string modelName, DPoint3d masterOrigin, DPoint3d refOrigin, DMatrix3d rotMatrix , int nestDepth)
      {
          bool noErr = false;
          string logicalName = string.Empty;
          string attachDescription = "Drawing files";

          try
          {

              // hier gaan we houden met een logische naam , als de tiles identiek worden gezet
              //  dan toch wijzigingen doorvoeren in de 1te 3vertices.
              logicalName = "Drawings";

              // The moniker of the active file is used, so the attached model must be in that same
              // file.
              DgnDocumentMoniker dfMoniker = Session.Instance.GetActiveDgnFile().GetDocument().GetMoniker();

              DgnAttachmentLoadOptions ldOptions = new DgnAttachmentLoadOptions(true, true, false);

              DgnAttachment existingTile = GetAttachmentFromLogical(logicalName, baseModel);

              if (existingTile != null)
              {
                  // old logical name;remove it & reload
                  baseModel.DeleteDgnAttachment(existingTile);
                  // Attachments are reloaded after the delete, before the replacement is created.
                  baseModel.ReadAndLoadDgnAttachments(ldOptions);
              }

              DgnAttachment tile = baseModel.CreateDgnAttachment(dfMoniker, modelName);

              if (tile != null)
              {
                  tile.LogicalName = logicalName;
                  tile.AttachDescription = attachDescription;
                  // Locate and snap locks are set on the new attachment, and the nest depth comes
                  // from the caller.
                  tile.SetLocateLock(true);
                  tile.SetSnapLock(true);
                  tile.NestDepth = nestDepth;
                  tile.SetScaleMode(DgnAttachment.ScaleMode.MasterUnit);
                  // The display scale follows baseModel's sheet plot scale factor; a non-sheet
                  // base model uses whatever its sheet definition holds.
                  tile.DisplayScale = baseModel.GetModelInfo().GetSheetDefinition().PlotScaleFactor;

                  tile.SetRotMatrix(rotMatrix);
                  // Both origins are given in master units and converted with the active model's
                  // factor and global origin X/Y, as MU2UOR(DPoint3d) does.
                  tile.SetMasterOrigin(DgnHelper.MU2UOR(masterOrigin));
                  tile.SetRefOrigin(DgnHelper.MU2UOR(refOrigin));
                  // The attachment is written to the model only after all its settings are
                  // applied.
                  tile.WriteToModel(false);

                  noErr = true;
              }
              else
                  DgnHelper.ShowMessage(OutputMessagePriority.Error, "AttachModel: Cannot create attachment for output model");
          }
          catch (System.Exception ex)
          {
              DgnHelper.ShowMessage(OutputMessagePriority.Error, "AttachModel: " + ex.Message);
          }
          return noErr;

      }
      #endregion
      /// <summary>
      /// Every message goes to the notification manager; errors are also written to the console,
      /// with the message and the details each on their own line.
      /// </summary>
      public static void ShowMessage(OutputMessagePriority priority, string message, string details = "",
          OutputMessageAlert alert = OutputMessageAlert.None)
      {
          NotifyMessageDetails nmd = new NotifyMessageDetails(priority,
              message, details, Bentley.DgnPlatformNET.NotifyTextAttributes.None, alert);

          NotificationManager.OutputMessage(nmd);

          if (priority == OutputMessagePriority.Error)
          {
              Console.WriteLine(message);
              Console.WriteLine(details);
          }
      }

      public static void RunKeyinCommand(string keyin)
      {
          Session.Instance.Keyin(keyin);
      }
      /// <summary>
      /// The redraw targets the active viewport's number.
      /// </summary>
      public static void RedrawView(int viewNr)
      {
          Viewport vpActive = Session.GetActiveViewport();
          mdlView_updateSingle(vpActive.ViewNumber);
      }
      /// <summary>
      /// Only viewNumber 0 is handled, and it reads the active viewport. Any other number leaves
      /// the four ref values as they were passed in.
      /// </summary>
      public static void GetViewRange(int viewNumber, ref double lowX, ref double lowY, ref double highX, ref double highY)
      {
          Viewport vpActive = null;
          ViewInformation vInfo = null;
          if (viewNumber == 0)
          {
              vpActive = Session.GetActiveViewport();
              vInfo = vpActive.GetViewInformation();

              DPoint3d pOrigin = new DPoint3d(vInfo.Origin);
              DPoint3d pMax = new DPoint3d(vInfo.Origin);

              // The high corner is origin plus delta on X and Y only. With origin X 5000, delta
              // 20000 and 10000 UOR per master unit, lowX is 0 and highX is 2.
              pMax.X = pMax.X + vInfo.Delta.X;
              pMax.Y = pMax.Y + vInfo.Delta.Y;

              lowX = DgnHelper.UOR2MU_X(pOrigin.X);
              lowY = DgnHelper.UOR2MU_Y(pOrigin.Y);

              highX = DgnHelper.UOR2MU_X(pMax.X);
              highY = DgnHelper.UOR2MU_Y(pMax.Y);
          }
      }
      public static ArrayList GetLineStyleList()
      {
          ArrayList list = new ArrayList();

          // Names come from the system line style map in its entry order, with no filtering or
          // de-duplication.
          LsSystemMap activeMap = LsSystemMap.GetSystemMap();

          foreach (LsMapEntry lsEntry in activeMap.GetLsMapEntries())
          {

              list.Add(lsEntry.StyleName);

          }

          return list;
      }
      public static ArrayList GetTextStyleList()
      {
          ArrayList list = new ArrayList();


          // get textstyles from current file
          foreach (DgnTextStyle textStyle in DgnHelper.GetActiveDesignFile().GetTextStyles())
          {
              list.Add(textStyle.Name);
          }

          // and other libs
          DgnLibIterator thisLibIterator = new DgnLibIterator(DgnLibSelector.Loaded);

          // Loop through each workspace/DGN library combination:
          foreach (DgnFile oneDgnFile in thisLibIterator)
          {
              // Loop through all the text styles:
              foreach (DgnTextStyle libraryStyle in oneDgnFile.GetTextStyles())
              {
                  // A library style is added with a "*" prefix, and only if neither its plain name
                  // nor its prefixed name is already present, so active-file styles take
                  // precedence and a name shared by several libraries appears once.
                  if (!list.Contains(libraryStyle.Name) && !list.Contains("*" + libraryStyle.Name))
                      list.Add("*" + libraryStyle.Name);
              }
          }

          return list;
      }

      /// <summary>
      /// Maps the "...Center" spellings for the middle row to their "...Middle" names, then parses
      /// the enum name. The parse is case-sensitive, so an unknown name throws ArgumentException,
      /// and a null argument fails at the first Equals call.
      /// </summary>
      public static TextElementJustification GetJustificationFromText(string just)
      {
          just = just.Equals("LeftCenter") ? "LeftMiddle" : just;
          just = just.Equals("CenterCenter") ? "CenterMiddle" : just;
          just = just.Equals("RightCenter") ? "RightMiddle" : just;

          return (TextElementJustification)Enum.Parse(typeof(TextElementJustification), just);
      }
  }
}
