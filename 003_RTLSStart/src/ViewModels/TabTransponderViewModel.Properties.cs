/*
 * Holds the bindable state of the transponder settings tab: status readings, power-management
 * thresholds, acceleration values, the chosen configuration file, one running flag and one
 * canceled flag per operation, and a glow state for each button. Each Start method sets
 * AnyIsRunning, clears its own canceled flag, sets its running flag, awaits a task defined
 * elsewhere in the class, and then clears the flags again. Each Stop method only raises the
 * canceled flag and lights the stop button's glow, so the running task has to check the flag
 * itself. The Can properties are computed from private fields, and Caliburn.Micro's action
 * conventions pair each one with the method of the same name to enable or disable its button. They
 * are re-read only when some setter raises a notification naming them. The constructor receives
 * the event aggregator and the relay, while ApplicationSettings arrives later through a MEF
 * property import.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using RTLSStart.Classes;
using RTLSStart.Globals;
using RTLSStart.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using NLog;
using Effects;

namespace RTLSStart.ViewModels
{
  partial class TabTransponderViewModel : TabViewModelClass, IHandle<MessageClass>, IDeactivateViewModel
  {
    /// <summary>
    /// Starts true, so every Start guard that tests it stays false until code elsewhere in the
    /// class sets it false. The plain Get and Set guards do not test it.
    /// </summary>
    private bool _transponderMACHasError = true;

    private uint _firmwareUpdateProgressMaximum = 1;

    /// <summary>
    /// Starts at the off function instead of null. The LED Can guards require a non-null function,
    /// so this field does not block them at startup.
    /// </summary>
    private LEDOutputFunctionClass _ledOutputFunction = LEDOutputFunctionClass.LEDOutputFunctionOff;

    #region public properties

    #region tabviewmodelclass properties

    public override string Abbreviation { get; set; } = "TRA";

    public override string DisplayName { get; set; } = "Transponder settings";

    #endregion

    #region initialize properties
    /// <summary>
    /// Changing the flag also refreshes CanStopGetSetConfiguration, which reads it. Once it is true
    /// the stop guard turns false, so stop can be pressed only once per run.
    /// </summary>
    public bool GetSetConfigurationIsCanceled
    {
      get
      {
        return _getSetConfigurationIsCanceled;
      }
      set
      {
        if (_getSetConfigurationIsCanceled != value)
        {
          _getSetConfigurationIsCanceled = value;
          NotifyOfPropertyChange("GetSetConfigurationIsCanceled");
          NotifyOfPropertyChange(() => CanStopGetSetConfiguration);
        }
      }
    }
    #endregion
    #region load from / save to file properties

    /// <summary>
    /// Assigning a different path runs File.Exists at once and passes the result to
    /// ConfigurationFileIsValid, whose setter in turn refreshes CanStartLoadConfigurationFromFile.
    /// The check runs only when the path text changes. A file created or deleted later is therefore
    /// not noticed until the path is assigned again.
    /// </summary>
    public string ConfigurationFile
    {
      get
      {
        return _configurationFile;
      }
      set
      {
        if (_configurationFile != value)
        {
          _configurationFile = value;
          ConfigurationFileIsValid = File.Exists(_configurationFile);
          NotifyOfPropertyChange("ConfigurationFile");
        }
      }
    }

    /// <summary>
    /// This flag is one of the four conditions in CanStartLoadConfigurationFromFile, so its setter
    /// must notify that guard. An equal value raises nothing.
    /// </summary>
    public bool ConfigurationFileIsValid
    {
      get
      {
        return _configurationFileIsValid;
      }
      set
      {
        if (_configurationFileIsValid != value)
        {
          _configurationFileIsValid = value;
          NotifyOfPropertyChange("ConfigurationFileIsValid");
          NotifyOfPropertyChange(() => CanStartLoadConfigurationFromFile);
        }
      }
    }

    /// <summary>
    /// The running flag and the canceled flag both feed CanStopLoadConfigurationFromFile, which is
    /// true only while running and not canceled, so both setters notify it. Example: running=true
    /// with canceled=false enables stop. A stop press sets canceled=true and disables stop again
    /// even though the task is still running.
    /// </summary>
    public bool LoadConfigurationFromFileIsRunning
    {
      get
      {
        return _loadConfigurationFromFileIsRunning;
      }
      set
      {
        if (_loadConfigurationFromFileIsRunning != value)
        {
          _loadConfigurationFromFileIsRunning = value;
          NotifyOfPropertyChange("LoadConfigurationFromFileIsRunning");
          NotifyOfPropertyChange(() => CanStopLoadConfigurationFromFile);
        }
      }
    }

    /// <summary>
    /// The Start method resets this flag to false before it sets the running flag. The stop guard
    /// therefore sees a fresh run instead of the previous run's cancellation.
    /// </summary>
    public bool LoadConfigurationFromFileIsCanceled
    {
      get
      {
        return _loadConfigurationFromFileIsCanceled;
      }
      set
      {
        if (_loadConfigurationFromFileIsCanceled != value)
        {
          _loadConfigurationFromFileIsCanceled = value;
          NotifyOfPropertyChange("LoadConfigurationFromFileIsCanceled");
          NotifyOfPropertyChange(() => CanStopLoadConfigurationFromFile);
        }
      }
    }

    public string LoadConfigurationFromFileStatus
    {
      get
      {
        return _loadConfigurationFromFileStatus;
      }
      set
      {
        if (_loadConfigurationFromFileStatus != value)
        {
          _loadConfigurationFromFileStatus = value;
          NotifyOfPropertyChange("LoadConfigurationFromFileStatus");
        }
      }
    }
    #endregion
    #region status properties
    /// <summary>
    /// Compared with != before assignment, so assigning an equal value raises no notification.
    /// Whether two VersionClass instances count as equal depends on how that class defines the
    /// operator.
    /// </summary>
    public VersionClass FirmwareVersion
    {
      get
      {
        return _firmwareVersion;
      }
      set
      {
        if (_firmwareVersion != value)
        {
          _firmwareVersion = value;
          NotifyOfPropertyChange("FirmwareVersion");
        }
      }
    }

    /// <summary>
    /// The ?? default expression turns a null assignment into 0 before the comparison, so the field
    /// receives 0 instead of null. Assigning null while 0 is already stored therefore raises no
    /// notification.
    /// </summary>
    public uint? HardwareID
    {
      get
      {
        return _hardwareID;
      }
      set
      {
        var newValue = value ?? default;
        if (_hardwareID != newValue)
        {
          _hardwareID = newValue;
          NotifyOfPropertyChange("HardwareID");
        }
      }
    }

    /// <summary>
    /// Follows the same null-to-0 rule as HardwareID, and it notifies only on a real change.
    /// </summary>
    public uint? Voltage
    {
      get
      {
        return _voltage;
      }
      set
      {
        var newValue = value ?? default;
        if (_voltage != newValue)
        {
          _voltage = newValue;
          NotifyOfPropertyChange("Voltage");
        }
      }
    }

    /// <summary>
    /// Follows the same null-to-0 rule as HardwareID.
    /// </summary>
    public uint? LocalisationCounter
    {
      get
      {
        return _localisationCounter;
      }
      set
      {
        var newValue = value ?? default;
        if (_localisationCounter != newValue)
        {
          _localisationCounter = newValue;
          NotifyOfPropertyChange("LocalisationCounter");
        }
      }
    }

    /// <summary>
    /// Follows the same null-to-0 rule as HardwareID.
    /// </summary>
    public uint? RangingCounter
    {
      get
      {
        return _rangingCounter;
      }
      set
      {
        var newValue = value ?? default;
        if (_rangingCounter != newValue)
        {
          _rangingCounter = newValue;
          NotifyOfPropertyChange("RangingCounter");
        }
      }
    }

    /// <summary>
    /// Changes smaller than 0.1 are dropped, and the old value is kept. Example: stored 21.0,
    /// assigned 21.05, so nothing changes. Assigned 21.2, so 21.2 is stored and notified. Because
    /// each new value is compared with the stored one, small steps of 21.0, 21.05 and 21.09 never
    /// update the stored 21.0.
    /// </summary>
    public double Temperature
    {
      get
      {
        return _temperature;
      }
      set
      {
        if (Math.Abs(_temperature - value) >= 0.1)
        {
          _temperature = value;
          NotifyOfPropertyChange("Temperature");
        }
      }
    }

    public bool GetSetStatus
    {
      get
      {
        return _getSetStatus;
      }
      set
      {
        if (_getSetStatus != value)
        {
          _getSetStatus = value;
          NotifyOfPropertyChange("GetSetStatus");
        }
      }
    }

    public string GetSetStatusStatus
    {
      get
      {
        return _getSetStatusStatus;
      }
      set
      {
        if (_getSetStatusStatus != value)
        {
          _getSetStatusStatus = value;
          NotifyOfPropertyChange("GetSetStatusStatus");
        }
      }
    }

    /// <summary>
    /// Feeds CanStopGetSetStatus together with GetSetStatusIsCanceled. Stop is enabled only while
    /// this is true and the canceled flag is false.
    /// </summary>
    public bool GetSetStatusIsRunning
    {
      get
      {
        return _getSetStatusIsRunning;
      }
      set
      {
        if (_getSetStatusIsRunning != value)
        {
          _getSetStatusIsRunning = value;
          NotifyOfPropertyChange("GetSetStatusIsRunning");
          NotifyOfPropertyChange(() => CanStopGetSetStatus);
        }
      }
    }

    /// <summary>
    /// Setting it true makes CanStopGetSetStatus false, so a second stop press is impossible during
    /// the same run.
    /// </summary>
    public bool GetSetStatusIsCanceled
    {
      get
      {
        return _getSetStatusIsCanceled;
      }
      set
      {
        if (_getSetStatusIsCanceled != value)
        {
          _getSetStatusIsCanceled = value;
          NotifyOfPropertyChange("GetSetStatusIsCanceled");
          NotifyOfPropertyChange(() => CanStopGetSetStatus);
        }
      }
    }
    #endregion
    #region powermanagement properties
    /// <summary>
    /// Follows the same null-to-0 rule as HardwareID. The Empty, Warning and Full thresholds are
    /// stored independently, and no ordering between them is enforced here.
    /// </summary>
    public ushort? VoltageLevelValueEmpty
    {
      get
      {
        return _voltageLevelValueEmpty;
      }
      set
      {
        var newValue = value ?? default;
        if (_voltageLevelValueEmpty != newValue)
        {
          _voltageLevelValueEmpty = newValue;
          NotifyOfPropertyChange("VoltageLevelValueEmpty");
        }
      }
    }

    public ushort? VoltageLevelValueWarning
    {
      get
      {
        return _voltageLevelValueWarning;
      }
      set
      {
        var newValue = value ?? default;
        if (_voltageLevelValueWarning != newValue)
        {
          _voltageLevelValueWarning = newValue;
          NotifyOfPropertyChange("VoltageLevelValueWarning");
        }
      }
    }

    /// <summary>
    /// Follows the same null-to-0 rule as HardwareID. It is not checked against the Empty or
    /// Warning threshold.
    /// </summary>
    public ushort? VoltageLevelValueFull
    {
      get
      {
        return _voltageLevelValueFull;
      }
      set
      {
        var newValue = value ?? default;
        if (_voltageLevelValueFull != newValue)
        {
          _voltageLevelValueFull = newValue;
          NotifyOfPropertyChange("VoltageLevelValueFull");
        }
      }
    }

    public bool GetSetVoltageLevel
    {
      get
      {
        return _getSetVoltageLevel;
      }
      set
      {
        if (_getSetVoltageLevel != value)
        {
          _getSetVoltageLevel = value;
          NotifyOfPropertyChange("GetSetVoltageLevel");
        }
      }
    }

    public string GetSetVoltageLevelStatus
    {
      get
      {
        return _getSetVoltageLevelStatus;
      }
      set
      {
        if (_getSetVoltageLevelStatus != value)
        {
          _getSetVoltageLevelStatus = value;
          NotifyOfPropertyChange("GetSetVoltageLevelStatus");
        }
      }
    }

    /// <summary>
    /// Notifies CanStopGetSetVoltageLevel as well as itself, because that guard is true only while
    /// running and not canceled.
    /// </summary>
    public bool GetSetVoltageLevelIsRunning
    {
      get
      {
        return _getSetVoltageLevelIsRunning;
      }
      set
      {
        if (_getSetVoltageLevelIsRunning != value)
        {
          _getSetVoltageLevelIsRunning = value;
          NotifyOfPropertyChange("GetSetVoltageLevelIsRunning");
          NotifyOfPropertyChange(() => CanStopGetSetVoltageLevel);
        }
      }
    }

    /// <summary>
    /// Setting it true disables the voltage-level stop button until the next Start resets it.
    /// </summary>
    public bool GetSetVoltageLevelIsCanceled
    {
      get
      {
        return _getSetVoltageLevelIsCanceled;
      }
      set
      {
        if (_getSetVoltageLevelIsCanceled != value)
        {
          _getSetVoltageLevelIsCanceled = value;
          NotifyOfPropertyChange("GetSetVoltageLevelIsCanceled");
          NotifyOfPropertyChange(() => CanStopGetSetVoltageLevel);
        }
      }
    }
    #endregion
    #region acceleration properties
    /// <summary>
    /// Caliburn.Micro's Set compares the new value with the current one and raises PropertyChanged
    /// for this member only when they differ. It notifies nothing else, so properties that must
    /// also refresh a Can guard use the hand-written form instead.
    /// </summary>
    public string AccelerationMaximumX
    {
      get
      {
        return _accelerationMaximumX;
      }
      set
      {
        Set(ref _accelerationMaximumX, value);
      }
    }

    public string AccelerationMaximumY
    {
      get
      {
        return _accelerationMaximumY;
      }
      set
      {
        Set(ref _accelerationMaximumY, value);
      }
    }

    public string AccelerationMaximumZ
    {
      get
      {
        return _accelerationMaximumZ;
      }
      set
      {
        Set(ref _accelerationMaximumZ, value);
      }
    }

    public string AccelerationLastX
    {
      get
      {
        return _accelerationLastX;
      }
      set
      {
        Set(ref _accelerationLastX, value);
      }
    }

    public string AccelerationLastY
    {
      get
      {
        return _accelerationLastY;
      }
      set
      {
        Set(ref _accelerationLastY, value);
      }
    }

    public string AccelerationLastZ
    {
      get
      {
        return _accelerationLastZ;
      }
      set
      {
        Set(ref _accelerationLastZ, value);
      }
    }

    /// <summary>
    /// Uses Set like the text values, so no Can guard is refreshed when it changes.
    /// </summary>
    public bool AccelerationGetMaxValues
    {
      get
      {
        return _accelerationGetMaxValues;
      }
      set
      {
        Set(ref _accelerationGetMaxValues, value);
      }
    }

    public bool AccelerationGetLastValues
    {
      get
      {
        return _accelerationGetLastValues;
      }
      set
      {
        Set(ref _accelerationGetLastValues, value);
      }
    }

    public bool AccelerationResetMaxValues
    {
      get
      {
        return _accelerationResetMaxValues;
      }
      set
      {
        Set(ref _accelerationResetMaxValues, value);
      }
    }

    public string GetSetAccelerationStatus
    {
      get
      {
        return _getSetAccelerationStatus;
      }
      set
      {
        Set(ref _getSetAccelerationStatus, value);
      }
    }

    /// <summary>
    /// Written by hand instead of with Set so that it can also notify CanStopGetSetAcceleration,
    /// which reads this field.
    /// </summary>
    public bool GetSetAccelerationIsRunning
    {
      get
      {
        return _getSetAccelerationIsRunning;
      }
      set
      {
        if (_getSetAccelerationIsRunning != value)
        {
          _getSetAccelerationIsRunning = value;
          NotifyOfPropertyChange("GetSetAccelerationIsRunning");
          NotifyOfPropertyChange(() => CanStopGetSetAcceleration);
        }
      }
    }

    /// <summary>
    /// Paired with the running flag: CanStopGetSetAcceleration is true only while running and not
    /// yet canceled.
    /// </summary>
    public bool GetSetAccelerationIsCanceled
    {
      get
      {
        return _getSetAccelerationIsCanceled;
      }
      set
      {
        if (_getSetAccelerationIsCanceled != value)
        {
          _getSetAccelerationIsCanceled = value;
          NotifyOfPropertyChange("GetSetAccelerationIsCanceled");
          NotifyOfPropertyChange(() => CanStopGetSetAcceleration);
        }
      }
    }
    #endregion
    #region properties for UI elements 'can'

    /// <summary>
    /// These getters raise no notifications of their own. Each is re-read only when a setter calls
    /// NotifyOfPropertyChange with its name, so any new field dependency needs a matching
    /// notification in that field's setter.
    /// </summary>
    public bool CanStartSaveConfigurationToFile
    {
      get
      {
        // The single _anyIsRunning flag is shared by every operation. While any one of them runs,
        // every Start, Get and Set guard is false, so only one operation at a time can be started
        // from this tab.
        return _isConnected && !_transponderMACHasError && !_anyIsRunning;
      }
    }

    public bool CanStopSaveConfigurationToFile
    {
      get
      {
        // True only between a Start and the first stop press of the same run.
        return _saveConfigurationToFileIsRunning && !_saveConfigurationToFileIsCanceled;
      }
    }

    public bool CanStartLoadConfigurationFromFile
    {
      get
      {
        // This is the only Start guard that also needs an existing file, taken from
        // ConfigurationFileIsValid at the time the path was assigned.
        return _isConnected && !_transponderMACHasError && _configurationFileIsValid && !_anyIsRunning;
      }
    }

    public bool CanStopLoadConfigurationFromFile
    {
      get
      {
        return _loadConfigurationFromFileIsRunning && !_loadConfigurationFromFileIsCanceled;
      }
    }

    public bool CanStartFirmwareUpdate
    {
      get
      {
        // The before and after configuration files are nullable flags, and ?? true treats null as
        // acceptable, so only an explicit false blocks the update. Example: connected, MAC valid,
        // nothing running, before=null, firmware file valid, after=false gives false because of
        // the after file alone.
        return _isConnected && !_transponderMACHasError && !_anyIsRunning && (_firmwareUpdateConfigurationFileBeforeIsValid ?? true) && _firmwareUpdateFileIsValid && (_firmwareUpdateConfigurationFileAfterIsValid ?? true);
      }
    }

    public bool CanStopFirmwareUpdate
    {
      get
      {
        return _firmwareUpdateIsRunning && !_firmwareUpdateIsCanceled;
      }
    }

    /// <summary>
    /// The combined Start also requires a valid MAC and a non-null LED function. The separate Get
    /// guard below checks only the connection and the shared running flag.
    /// </summary>
    public bool CanStartGetSetLEDOutputFunction
    {
      get
      {
        return _isConnected && !_transponderMACHasError && !_anyIsRunning && _ledOutputFunction != null;
      }
    }

    public bool CanStopGetSetLEDOutputFunction
    {
      get
      {
        return _getSetLEDOutputFunctionIsRunning && !_getSetLEDOutputFunctionIsCanceled;
      }
    }

    public bool CanGetLEDOutputFunction
    {
      get
      {
        return _isConnected && !_anyIsRunning;
      }
    }

    /// <summary>
    /// Requires a non-null LED function, which the Get guard does not, because a Set needs a value
    /// to apply.
    /// </summary>
    public bool CanSetLEDOutputFunction
    {
      get
      {
        return _isConnected && !_anyIsRunning && _ledOutputFunction != null;
      }
    }

    /// <summary>
    /// Same three conditions as the status, voltage-level and acceleration Start guards.
    /// </summary>
    public bool CanStartGetSetConfiguration
    {
      get
      {
        return _isConnected && !_transponderMACHasError && !_anyIsRunning;
      }
    }

    public bool CanStopGetSetConfiguration
    {
      get
      {
        return _getSetConfigurationIsRunning && !_getSetConfigurationIsCanceled;
      }
    }

    /// <summary>
    /// The configuration, status, voltage-level and acceleration Get and Set guards all use the
    /// same two conditions. Unlike the Start guards, they ignore _transponderMACHasError.
    /// </summary>
    public bool CanGetConfiguration
    {
      get
      {
        return _isConnected && !_anyIsRunning;
      }
    }

    public bool CanSetConfiguration
    {
      get
      {
        return _isConnected && !_anyIsRunning;
      }
    }

    public bool CanStartGetSetStatus
    {
      get
      {
        return _isConnected && !_transponderMACHasError && !_anyIsRunning;
      }
    }

    public bool CanStopGetSetStatus
    {
      get
      {
        return _getSetStatusIsRunning && !_getSetStatusIsCanceled;
      }
    }

    public bool CanGetStatus
    {
      get
      {
        return _isConnected && !_anyIsRunning;
      }
    }

    public bool CanSetStatus
    {
      get
      {
        return _isConnected && !_anyIsRunning;
      }
    }

    public bool CanStartGetSetVoltageLevel
    {
      get
      {
        return _isConnected && !_transponderMACHasError && !_anyIsRunning;
      }
    }

    public bool CanStopGetSetVoltageLevel
    {
      get
      {
        return _getSetVoltageLevelIsRunning && !_getSetVoltageLevelIsCanceled;
      }
    }

    public bool CanGetVoltageLevel
    {
      get
      {
        return _isConnected && !_anyIsRunning;
      }
    }

    public bool CanSetVoltageLevel
    {
      get
      {
        return _isConnected && !_anyIsRunning;
      }
    }

    public bool CanStartGetSetAcceleration
    {
      get
      {
        return _isConnected && !_transponderMACHasError && !_anyIsRunning;
      }
    }

    public bool CanStopGetSetAcceleration
    {
      get
      {
        return _getSetAccelerationIsRunning && !_getSetAccelerationIsCanceled;
      }
    }

    public bool CanGetAcceleration
    {
      get
      {
        return _isConnected && !_anyIsRunning;
      }
    }

    public bool CanSetAcceleration
    {
      get
      {
        return _isConnected && !_anyIsRunning;
      }
    }
    #endregion
    #region properties for UI element 'glow'

    /// <summary>
    /// Unlike the value setters, the glow setters notify on every assignment, even an equal one, so
    /// bound elements re-read the state each time it is set.
    /// </summary>
    public GlowBehavior.GlowState StartSaveConfigurationToFileGlowState
    {
      get
      {
        return _startSaveConfigurationToFileGlowState;
      }
      set
      {
        _startSaveConfigurationToFileGlowState = value;
        NotifyOfPropertyChange("StartSaveConfigurationToFileGlowState");
      }
    }

    public GlowBehavior.GlowState StopSaveConfigurationToFileGlowState
    {
      get
      {
        return _stopSaveConfigurationToFileGlowState;
      }
      set
      {
        _stopSaveConfigurationToFileGlowState = value;
        NotifyOfPropertyChange("StopSaveConfigurationToFileGlowState");
      }
    }

    public GlowBehavior.GlowState StartLoadConfigurationFromFileGlowState
    {
      get
      {
        return _startLoadConfigurationFromFileGlowState;
      }
      set
      {
        _startLoadConfigurationFromFileGlowState = value;
        NotifyOfPropertyChange("StartLoadConfigurationFromFileGlowState");
      }
    }

    public GlowBehavior.GlowState StopLoadConfigurationFromFileGlowState
    {
      get
      {
        return _stopLoadConfigurationFromFileGlowState;
      }
      set
      {
        _stopLoadConfigurationFromFileGlowState = value;
        NotifyOfPropertyChange("StopLoadConfigurationFromFileGlowState");
      }
    }

    public GlowBehavior.GlowState StartFirmwareUpdateGlowState
    {
      get
      {
        return _startFirmwareUpdateGlowState;
      }
      set
      {
        _startFirmwareUpdateGlowState = value;
        NotifyOfPropertyChange("StartFirmwareUpdateGlowState");
      }
    }

    /// <summary>
    /// Set to Active by StopFirmwareUpdate each time the stop action runs.
    /// </summary>
    public GlowBehavior.GlowState StopFirmwareUpdateGlowState
    {
      get
      {
        return _stopFirmwareUpdateGlowState;
      }
      set
      {
        _stopFirmwareUpdateGlowState = value;
        NotifyOfPropertyChange("StopFirmwareUpdateGlowState");
      }
    }

    public GlowBehavior.GlowState StartGetSetLEDOutputFunctionGlowState
    {
      get
      {
        return _startGetSetLEDOutputFunctionGlowState;
      }
      set
      {
        _startGetSetLEDOutputFunctionGlowState = value;
        NotifyOfPropertyChange("StartGetSetLEDOutputFunctionGlowState");
      }
    }

    public GlowBehavior.GlowState StopGetSetLEDOutputFunctionGlowState
    {
      get
      {
        return _stopGetSetLEDOutputFunctionGlowState;
      }
      set
      {
        _stopGetSetLEDOutputFunctionGlowState = value;
        NotifyOfPropertyChange("StopGetSetLEDOutputFunctionGlowState");
      }
    }

    public GlowBehavior.GlowState GetLEDOutputFunctionGlowState
    {
      get
      {
        return _getLEDOutputFunctionGlowState;
      }
      set
      {
        _getLEDOutputFunctionGlowState = value;
        NotifyOfPropertyChange("GetLEDOutputFunctionGlowState");
      }
    }

    public GlowBehavior.GlowState SetLEDOutputFunctionGlowState
    {
      get
      {
        return _setLEDOutputFunctionGlowState;
      }
      set
      {
        _setLEDOutputFunctionGlowState = value;
        NotifyOfPropertyChange("SetLEDOutputFunctionGlowState");
      }
    }

    public GlowBehavior.GlowState StartGetSetConfigurationGlowState
    {
      get
      {
        return _startGetSetConfigurationGlowState;
      }
      set
      {
        _startGetSetConfigurationGlowState = value;
        NotifyOfPropertyChange("StartGetSetConfigurationGlowState");
      }
    }

    public GlowBehavior.GlowState StopGetSetConfigurationGlowState
    {
      get
      {
        return _stopGetSetConfigurationGlowState;
      }
      set
      {
        _stopGetSetConfigurationGlowState = value;
        NotifyOfPropertyChange("StopGetSetConfigurationGlowState");
      }
    }

    public GlowBehavior.GlowState GetConfigurationGlowState
    {
      get
      {
        return _getConfigurationGlowState;
      }
      set
      {
        _getConfigurationGlowState = value;
        NotifyOfPropertyChange("GetConfigurationGlowState");
      }
    }

    public GlowBehavior.GlowState SetConfigurationGlowState
    {
      get
      {
        return _setConfigurationGlowState;
      }
      set
      {
        _setConfigurationGlowState = value;
        NotifyOfPropertyChange("SetConfigurationGlowState");
      }
    }

    public GlowBehavior.GlowState StartGetSetStatusGlowState
    {
      get
      {
        return _startGetSetStatusGlowState;
      }
      set
      {
        _startGetSetStatusGlowState = value;
        NotifyOfPropertyChange("StartGetSetStatusGlowState");
      }
    }

    public GlowBehavior.GlowState StopGetSetStatusGlowState
    {
      get
      {
        return _stopGetSetStatusGlowState;
      }
      set
      {
        _stopGetSetStatusGlowState = value;
        NotifyOfPropertyChange("StopGetSetStatusGlowState");
      }
    }

    public GlowBehavior.GlowState GetStatusGlowState
    {
      get
      {
        return _getStatusGlowState;
      }
      set
      {
        _getStatusGlowState = value;
        NotifyOfPropertyChange("GetStatusGlowState");
      }
    }

    public GlowBehavior.GlowState SetStatusGlowState
    {
      get
      {
        return _setStatusGlowState;
      }
      set
      {
        _setStatusGlowState = value;
        NotifyOfPropertyChange("SetStatusGlowState");
      }
    }

    public GlowBehavior.GlowState StartGetSetVoltageLevelGlowState
    {
      get
      {
        return _startGetSetVoltageLevelGlowState;
      }
      set
      {
        _startGetSetVoltageLevelGlowState = value;
        NotifyOfPropertyChange("StartGetSetVoltageLevelGlowState");
      }
    }

    public GlowBehavior.GlowState StopGetSetVoltageLevelGlowState
    {
      get
      {
        return _stopGetSetVoltageLevelGlowState;
      }
      set
      {
        _stopGetSetVoltageLevelGlowState = value;
        NotifyOfPropertyChange("StopGetSetVoltageLevelGlowState");
      }
    }

    public GlowBehavior.GlowState GetVoltageLevelGlowState
    {
      get
      {
        return _getVoltageLevelGlowState;
      }
      set
      {
        _getVoltageLevelGlowState = value;
        NotifyOfPropertyChange("GetVoltageLevelGlowState");
      }
    }

    public GlowBehavior.GlowState SetVoltageLevelGlowState
    {
      get
      {
        return _setVoltageLevelGlowState;
      }
      set
      {
        _setVoltageLevelGlowState = value;
        NotifyOfPropertyChange("SetVoltageLevelGlowState");
      }
    }

    public GlowBehavior.GlowState StartGetSetAccelerationGlowState
    {
      get
      {
        return _startGetSetAccelerationGlowState;
      }
      set
      {
        _startGetSetAccelerationGlowState = value;
        NotifyOfPropertyChange("StartGetSetAccelerationGlowState");
      }
    }

    public GlowBehavior.GlowState StopGetSetAccelerationGlowState
    {
      get
      {
        return _stopGetSetAccelerationGlowState;
      }
      set
      {
        _stopGetSetAccelerationGlowState = value;
        NotifyOfPropertyChange("StopGetSetAccelerationGlowState");
      }
    }

    public GlowBehavior.GlowState GetAccelerationGlowState
    {
      get
      {
        return _getAccelerationGlowState;
      }
      set
      {
        _getAccelerationGlowState = value;
        NotifyOfPropertyChange("GetAccelerationGlowState");
      }
    }
    #endregion

    /// <summary>
    /// MEF satisfies this property import after the importing constructor has run, so it is still
    /// null inside the constructor and must not be used there.
    /// </summary>
    [Import]
    public ApplicationSettings ApplicationSettings { get; set; }

    /// <summary>
    /// Enumerable.Range(0, 8) yields the eight byte values 0 to 7. The query is lazy, so it is
    /// re-run on each enumeration and needs no backing list.
    /// </summary>
    public IEnumerable<byte> LEDColorIndexes { get; } = Enumerable.Range(0, 8).Select(_ => (byte)_);

    /// <summary>
    /// The same eight values, 0 to 7, as LEDColorIndexes, kept as a separate sequence.
    /// </summary>
    public IEnumerable<byte> LEDPatternIndexes { get; } = Enumerable.Range(0, 8).Select(_ => (byte)_);

    #endregion
    #region constructor/destructor
    /// <summary>
    /// MEF calls this constructor with the shared event aggregator and relay. From construction
    /// onward, the UI-thread subscription delivers MessageClass messages to this instance's handler
    /// on the UI thread.
    /// </summary>
    [ImportingConstructor]
    public TabTransponderViewModel(IEventAggregator eventAggregator, GlobalRelay globalRelay)
    {
      _eventAggregator = eventAggregator;
      _eventAggregator.SubscribeOnUIThread(this);

      _globalRelay = globalRelay;
    }

    #endregion

    #region load from / save to file methods

    public async void StartSaveConfigurationToFile()
    {
      // The dialog starts with the given suggested name, and its filter limits the listing to
      // .rtlscfg files.
      var saveFileDialog = new SaveFileDialog { FileName = "Transponder_$$$", Filter = "Configuration file|*.rtlscfg" };
      // ShowDialog returns bool?. A null result is treated like Cancel, so nothing is started and
      // no flag changes unless the user confirms a file.
      if (saveFileDialog.ShowDialog() ?? false)
      {
        // The flags bracket the await: AnyIsRunning and the running flag are set before the task
        // starts, and both are cleared after it completes. The path chosen in the dialog goes
        // straight to the task.
        AnyIsRunning = true;
        SaveConfigurationToFileIsCanceled = false;
        SaveConfigurationToFileIsRunning = true;
        await SaveConfigurationToFileTask(saveFileDialog.FileName);
        AnyIsRunning = false;
        SaveConfigurationToFileIsRunning = false;
      }
    }

    /// <summary>
    /// Does not interrupt the task. It only sets the canceled flag for the running task to check,
    /// and it lights the stop button's glow.
    /// </summary>
    public void StopSaveConfigurationToFile()
    {
      SaveConfigurationToFileIsCanceled = true;
      StopSaveConfigurationToFileGlowState = GlowBehavior.GlowState.Active;
    }

    #endregion
    #region load from / save to ApplicationSettings methods
    /// <summary>
    /// Copies the current MAC text into ApplicationSettings.HighlightTransponder.
    /// SetTransponderMACStar reads that setting back, so the two methods save and restore one
    /// remembered MAC.
    /// </summary>
    public void SaveTransponderMACStar()
    {
      ApplicationSettings.HighlightTransponder = TransponderMACAsString;
    }

    public void SetTransponderMACStar()
    {
      TransponderMACAsString = ApplicationSettings.HighlightTransponder;
    }

    /// <summary>
    /// Replaces the MAC text with BroadcastMACAsString.
    /// </summary>
    public void SetTransponderMACFF()
    {
      TransponderMACAsString = BroadcastMACAsString;
    }

    /// <summary>
    /// No dialog is shown here, because the file already comes from ConfigurationFile, which the
    /// guard requires to exist. The canceled flag is cleared before the running flag is set, so
    /// CanStopLoadConfigurationFromFile evaluates true when the running setter notifies it.
    /// </summary>
    public async void StartLoadConfigurationFromFile()
    {
      AnyIsRunning = true;
      LoadConfigurationFromFileIsCanceled = false;
      LoadConfigurationFromFileIsRunning = true;
      await LoadConfigurationFromFile();
      LoadConfigurationFromFileIsRunning = false;
      AnyIsRunning = false;
    }

    /// <summary>
    /// Only sets the flag that the load task is expected to read. Because the stop guard is now
    /// false, the button cannot be pressed again during this run.
    /// </summary>
    public void StopLoadConfigurationFromFile()
    {
      LoadConfigurationFromFileIsCanceled = true;
      StopLoadConfigurationFromFileGlowState = GlowBehavior.GlowState.Active;
    }

    /// <summary>
    /// Empties the remembered configuration-file list kept in ApplicationSettings. The list belongs
    /// to ApplicationSettings, not to this view model.
    /// </summary>
    public void ClearConfigurationFiles()
    {
      ApplicationSettings.TransponderConfigurationFiles.Clear();
    }

    #endregion
    #region firmware update methods

    /// <summary>
    /// Follows the same bracket as the other Start methods: it sets the shared and running flags,
    /// clears cancellation, awaits the task, and then clears the running and shared flags in that
    /// order.
    /// </summary>
    public async void StartFirmwareUpdate()
    {
      AnyIsRunning = true;
      FirmwareUpdateIsCanceled = false;
      FirmwareUpdateIsRunning = true;
      await LoadConfigurationFromFileTask();
      FirmwareUpdateIsRunning = false;
      AnyIsRunning = false;
    }

    /// <summary>
    /// The firmware task has to poll FirmwareUpdateIsCanceled itself. This method only raises the
    /// flag and lights the stop glow.
    /// </summary>
    public void StopFirmwareUpdate()
    {
      FirmwareUpdateIsCanceled = true;
      StopFirmwareUpdateGlowState = GlowBehavior.GlowState.Active;
    }

    /// <summary>
    /// Clears the list of configuration files applied before a firmware update. The nullable
    /// validity flag for this choice is tested with ?? true in CanStartFirmwareUpdate.
    /// </summary>
    public void ClearFirmwareUpdateConfigurationFilesBefore()
    {
      ApplicationSettings.TransponderFirmwareUpdateConfigurationFilesBefore.Clear();
    }

    public void ClearFirmwareUpdateFiles()
    {
      ApplicationSettings.TransponderFirmwareUpdateFiles.Clear();
    }

    /// <summary>
    /// Clears the list of configuration files applied after a firmware update, kept in
    /// ApplicationSettings next to the before-list and the firmware list.
    /// </summary>
    public void ClearFirmwareUpdateConfigurationFilesAfter()
    {
      ApplicationSettings.TransponderFirmwareUpdateConfigurationFilesAfter.Clear();
    }

    #endregion

    #region get/set LED output function methods
    /// <summary>
    /// The guard for this action also requires a non-null LED function. The method itself only sets
    /// the flags around the awaited task.
    /// </summary>
    public async void StartGetSetLEDOutputFunction()
    {
      AnyIsRunning = true;
      GetSetLEDOutputFunctionIsCanceled = false;
      GetSetLEDOutputFunctionIsRunning = true;
      await StartGetSetLEDOutputFunctionTask();
      GetSetLEDOutputFunctionIsRunning = false;
      AnyIsRunning = false;
    }

    /// <summary>
    /// Only sets the canceled flag and the stop glow. The LED task decides when to stop.
    /// </summary>
    public void StopGetSetLEDOutputFunction()
    {
      GetSetLEDOutputFunctionIsCanceled = true;
      StopGetSetLEDOutputFunctionGlowState = GlowBehavior.GlowState.Active;
    }

    public async void GetLEDOutputFunction()
    {
    }

    public async void SetLEDOutputFunction()
    {
    }

    #endregion

    #region get/set configuration methods
    /// <summary>
    /// The canceled flag is reset before the running flag is set. Because the
    /// GetSetConfigurationIsCanceled setter notifies CanStopGetSetConfiguration, stop becomes
    /// available for the new run.
    /// </summary>
    public async void StartGetSetConfiguration()
    {
      AnyIsRunning = true;
      GetSetConfigurationIsCanceled = false;
      GetSetConfigurationIsRunning = true;
      await StartGetSetConfigurationTask();
      GetSetConfigurationIsRunning = false;
      AnyIsRunning = false;
    }

    /// <summary>
    /// Setting GetSetConfigurationIsCanceled to true also disables the stop guard through its
    /// setter, and the glow marks that the request was registered.
    /// </summary>
    public void StopGetSetConfiguration()
    {
      GetSetConfigurationIsCanceled = true;
      StopGetSetConfigurationGlowState = GlowBehavior.GlowState.Active;
    }

    public async void GetConfiguration()
    {
    }

    public async void SetConfiguration()
    {
    }
    #endregion
  }
}
