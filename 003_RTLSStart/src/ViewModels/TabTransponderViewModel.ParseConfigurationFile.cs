/*
 * Reads transponder settings from an XML file into a TransponderInfoClass, reads a firmware
 * version from the header of a binary file, and records the current configuration file path at the
 * front of the application settings list. ParseConfigurationFile walks six sections in a fixed
 * order: DW1000 configurations, range configuration, colors, patterns, transponder configuration
 * and voltage levels. It shares one error flag and one message across all of them, so the first
 * failure stops all later parsing and names the offending element. Data stored into
 * transponderInfo before that failure is left in place.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

using Caliburn.Micro;

using RTLSStart.Classes;
using RTLSStart.Globals;

using RTLSLib;

namespace RTLSStart.ViewModels {
  partial class TabTransponderViewModel : TabViewModelClass, IHandle<MessageClass>, RTLSStart.Interfaces.IDeactivateViewModel {

    /// <summary>
    /// Puts the current configuration file path at index 0, so the newest path comes first. Nothing
    /// here removes an earlier entry with the same path.
    /// </summary>
    private void SaveConfigurationFilesToApplicationSettings() {
      this.ApplicationSettings.TransponderConfigurationFiles.Insert(0, _configurationFile);
    }

    /// <summary>
    /// Eight bytes of 0xFF, built with Enumerable.Repeat so the value cannot be mistyped.
    /// </summary>
    private static readonly tMAC64 BroadcastMAC = new tMAC64(Enumerable.Repeat((byte)255, 8).ToArray());
    /// <summary>
    /// Eight zero bytes, built the same way as BroadcastMAC.
    /// </summary>
    private static readonly tMAC64 DisableMAC = new tMAC64(Enumerable.Repeat((byte)0, 8).ToArray());

    /// <summary>
    /// Returns null unless the file header both arrives and declares a length that covers the
    /// version bytes. File.OpenRead is outside any try block, so a missing or locked file throws to
    /// the caller instead of returning null.
    /// </summary>
    private static async Task<(byte, byte, ushort)?> GetFirmwareVersionFromFile(string filename) {
      (byte, byte, ushort)? firmwareVersion = default;
      // Holds the header: bytes 0 to 3 are a length, bytes 4 to 7 are skipped, and bytes 8 to 11
      // are the version.
      var buffer = new byte[8 + 4];
      using (var file = File.OpenRead(filename)) {
        // ReadAsync may return fewer bytes than requested. Requiring more than 3 bytes ensures the
        // four length bytes were actually read before they are combined.
        if (await file.ReadAsync(buffer, 0, buffer.Length) > 3) {
          // Assembles the length little-endian. For example, bytes 0x20, 0x01, 0x00, 0x00 give
          // 0x120 = 288. Because the value is an int, a fourth byte of 0x80 or more makes it
          // negative, which fails the next test and yields null.
          var length = buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
          // A length of at least 12 means the declared content reaches the version at offsets 8 to
          // 11.
          if (length > 11) {
            var versionMajor = buffer[8];
            var versionMinor = buffer[9];
            // The revision is also little-endian. Bytes 0x34 and 0x12 give 0x1234 = 4660.
            var versionRevision = (ushort)(buffer[10] | (buffer[11] << 8));
            firmwareVersion = (versionMajor, versionMinor, versionRevision);
          }
        }
      }
      // Still null when the read was too short or the declared length was 11 or less.
      return firmwareVersion;
    }

    #region Parse Configuration File

    /// <summary>
    ///  This routine is specific for TabTransponderViewModel. 
    /// </summary>
    private static (bool parseError, string message) ParseConfigurationFile(string file, TransponderInfoClass transponderInfo) {
      // Both values are shared by every section below. Each section first tests parseError, so
      // setting it once skips everything that follows, and message keeps the first failure.
      var parseError = false;
      var message = string.Empty;
      try {
        var xmlDocument = new XmlDocument();
        // Load throws on a missing file or malformed XML. The catch at the end turns that into an
        // error result.
        xmlDocument.Load(file);
        XmlNode xmlRoot = xmlDocument.DocumentElement;
        if (xmlRoot != null) {
          // GlobalStrings names are used as XPath relative to the root. A missing container makes
          // the whole expression null, so that section is skipped without an error. Only entries
          // that are present but malformed count as failures.
          var dw1000ConfigurationNodes = xmlRoot.SelectSingleNode(GlobalStrings.DW1000Configurations)?.SelectNodes(GlobalStrings.DW1000Configuration);
          if (dw1000ConfigurationNodes != null) {
            // TakeWhile re-checks the flag before taking each entry. Once an entry fails, no later
            // entry is parsed, and entries already added stay in transponderInfo.
            foreach (XmlNode dw1000ConfigurationNode in dw1000ConfigurationNodes.OfType<XmlNode>().TakeWhile(_ => !parseError)) {
              // Enum.TryParse accepts either an enum name or a numeric string. A missing Index
              // attribute yields null, which fails the parse and reports an Index error.
              if (Enum.TryParse(dw1000ConfigurationNode.Attributes?[GlobalStrings.Index]?.InnerText, out tChannelMode index)) {
                // Each calibration power stays null when no matching CalibrationTxPower child
                // exists. The null is stored as-is in the tuple.
                uint? calibrationTxPower_PCG0 = default;
                uint? calibrationTxPower_PCG1 = default;
                var calibrationTxPowerNodes = dw1000ConfigurationNode.SelectNodes(GlobalStrings.CalibrationTxPower);
                // Calibration entries with a bad transceiver name or a non-numeric value are
                // skipped without setting parseError. A later entry for the same transceiver
                // overwrites an earlier one.
                if (calibrationTxPowerNodes != null)
                  foreach (XmlNode calibrationTxPowerNode in calibrationTxPowerNodes.OfType<XmlNode>())
                    if (Enum.TryParse(calibrationTxPowerNode.Attributes?[GlobalStrings.UWBTransceiver]?.InnerText, out tDW1000Number uwbTransceiver) && uint.TryParse(calibrationTxPowerNode.InnerText, out var calibrationTxPower))
                      switch (uwbTransceiver) {
                      // DW1000A maps to the PCG0 slot and DW1000B to the PCG1 slot. Any other
                      // tDW1000Number value is ignored.
                      case tDW1000Number.DW1000A:
                        calibrationTxPower_PCG0 = calibrationTxPower;
                        break;
                      case tDW1000Number.DW1000B:
                        calibrationTxPower_PCG1 = calibrationTxPower;
                        break;
                      }
                // Ten child elements are required and are checked in this order. The first one
                // that is missing or out of range decides the message. For example, byte.TryParse
                // rejects "256" or "-1", and ushort.TryParse rejects anything above 65535.
                if (byte.TryParse(dw1000ConfigurationNode.SelectSingleNode(GlobalStrings.ChannelNumber)?.InnerText, out var channelNumber))
                  if (byte.TryParse(dw1000ConfigurationNode.SelectSingleNode(GlobalStrings.PulseRepetitionFrequency)?.InnerText, out var pulseRepetitionFrequency))
                    if (byte.TryParse(dw1000ConfigurationNode.SelectSingleNode(GlobalStrings.TxPreambleLength)?.InnerText, out var txPreambleLength))
                      if (byte.TryParse(dw1000ConfigurationNode.SelectSingleNode(GlobalStrings.PreambleAcquisitionChunkSize)?.InnerText, out var preambleAcquisitionChunkSize))
                        if (byte.TryParse(dw1000ConfigurationNode.SelectSingleNode(GlobalStrings.TxPreambleCode)?.InnerText, out var txPreambleCode))
                          if (byte.TryParse(dw1000ConfigurationNode.SelectSingleNode(GlobalStrings.RxPreambleCode)?.InnerText, out var rxPreambleCode))
                            if (byte.TryParse(dw1000ConfigurationNode.SelectSingleNode(GlobalStrings.SFD)?.InnerText, out var sfd))
                              if (byte.TryParse(dw1000ConfigurationNode.SelectSingleNode(GlobalStrings.DataRate)?.InnerText, out var dataRate))
                                if (byte.TryParse(dw1000ConfigurationNode.SelectSingleNode(GlobalStrings.PHRMode)?.InnerText, out var pHRMode))
                                  if (ushort.TryParse(dw1000ConfigurationNode.SelectSingleNode(GlobalStrings.SFDTimeout)?.InnerText, out var sFDTimeout)) {
                                    // Tuple order must match the element type of
                                    // DW1000Configurations. The channel mode index is stored as
                                    // its byte value.
                                    transponderInfo.DW1000Configurations.Add((
                                      (byte)index,
                                      calibrationTxPower_PCG0,
                                      calibrationTxPower_PCG1,
                                      channelNumber,
                                      pulseRepetitionFrequency,
                                      txPreambleLength,
                                      preambleAcquisitionChunkSize,
                                        txPreambleCode,
                                        rxPreambleCode,
                                        sfd,
                                        dataRate,
                                        pHRMode,
                                        sFDTimeout
                                    ));
                                  } else {
                                    // The else branches run from innermost to outermost, so this
                                    // first else belongs to the last field parsed, SFDTimeout.
                                    // Each later else belongs to the field one step earlier.
                                    parseError = true;
                                    message = "DW1000Configuration ... parse error (" + GlobalStrings.SFDTimeout + ")";
                                  }
                                else {
                                  parseError = true;
                                  message = "DW1000Configuration ... parse error (" + GlobalStrings.PHRMode + ")";
                                }
                              else {
                                parseError = true;
                                message = "DW1000Configuration ... parse error (" + GlobalStrings.DataRate + ")";
                              }
                            else {
                              parseError = true;
                              message = "DW1000Configuration ... parse error (" + GlobalStrings.SFD + ")";
                            }
                          else {
                            parseError = true;
                            message = "DW1000Configuration ... parse error (" + GlobalStrings.RxPreambleCode + ")";
                          }
                        else {
                          parseError = true;
                          message = "DW1000Configuration ... parse error (" + GlobalStrings.TxPreambleCode + ")";
                        }
                      else {
                        parseError = true;
                        message = "DW1000Configuration ... parse error (" + GlobalStrings.PreambleAcquisitionChunkSize + ")";
                      }
                    else {
                      parseError = true;
                      message = "DW1000Configuration ... parse error (" + GlobalStrings.TxPreambleLength + ")";
                    }
                  else {
                    parseError = true;
                    message = "DW1000Configuration ... parse error (" + GlobalStrings.PulseRepetitionFrequency + ")";
                  }
                else {
                  parseError = true;
                  message = "DW1000Configuration ... parse error (" + GlobalStrings.ChannelNumber + ")";
                }
              } else {
                parseError = true;
                message = "DW1000Configuration ... parse error (" + GlobalStrings.Index + ")";
              }
            }
          }
          // Runs only when every DW1000 entry parsed. An absent RangeConfiguration node leaves
          // transponderInfo.RangeConfiguration untouched and raises no error.
          if (!parseError) {
            var rangeConfigurationNode = xmlRoot.SelectSingleNode(GlobalStrings.RangeConfiguration);
            if (rangeConfigurationNode != null) {
              // ChannelMode is parsed as a tChannelMode name or number and then stored as a byte.
              // The other twelve fields are plain unsigned integers of the widths shown.
              if (Enum.TryParse(rangeConfigurationNode.SelectSingleNode(GlobalStrings.ChannelMode)?.InnerText, out tChannelMode channelMode))
                if (ushort.TryParse(rangeConfigurationNode.SelectSingleNode(GlobalStrings.DiscoveryTimeout)?.InnerText, out var discoveryTimeout))
                  if (uint.TryParse(rangeConfigurationNode.SelectSingleNode(GlobalStrings.RangeInitToPollDelay)?.InnerText, out var rangeInitToPollDelay))
                    if (uint.TryParse(rangeConfigurationNode.SelectSingleNode(GlobalStrings.FinalToPollDelay)?.InnerText, out var finalToPollDelay))
                      if (byte.TryParse(rangeConfigurationNode.SelectSingleNode(GlobalStrings.RangeRepetitions)?.InnerText, out var rangeRepetitions))
                        if (byte.TryParse(rangeConfigurationNode.SelectSingleNode(GlobalStrings.BlinkRepetitions)?.InnerText, out var blinkRepetitions))
                          if (uint.TryParse(rangeConfigurationNode.SelectSingleNode(GlobalStrings.PollTxToRxDelay)?.InnerText, out var pollTxToRxDelay))
                            if (uint.TryParse(rangeConfigurationNode.SelectSingleNode(GlobalStrings.BlinkTxToRxDelay)?.InnerText, out var blinkTxToRxDelay))
                              if (uint.TryParse(rangeConfigurationNode.SelectSingleNode(GlobalStrings.ResponseRxToTxDelay)?.InnerText, out var responseRxToTxDelay))
                                if (ushort.TryParse(rangeConfigurationNode.SelectSingleNode(GlobalStrings.AntennaDelay)?.InnerText, out var antennaDelay))
                                  if (byte.TryParse(rangeConfigurationNode.SelectSingleNode(GlobalStrings.ActivityCode)?.InnerText, out var activityCode))
                                    if (ushort.TryParse(rangeConfigurationNode.SelectSingleNode(GlobalStrings.ActivityParameter)?.InnerText, out var activityParameter))
                                      if (byte.TryParse(rangeConfigurationNode.SelectSingleNode(GlobalStrings.AnchorCount)?.InnerText, out var anchorCount)) {
                                        // The whole thirteen-field tuple is assigned in one step,
                                        // so RangeConfiguration changes only when every field
                                        // parsed. On any failure it keeps its previous value.
                                        transponderInfo.RangeConfiguration = (
                                          (byte)channelMode,
                                          discoveryTimeout,
                                          rangeInitToPollDelay,
                                          finalToPollDelay,
                                          rangeRepetitions,
                                          blinkRepetitions,
                                          pollTxToRxDelay,
                                            blinkTxToRxDelay,
                                            responseRxToTxDelay,
                                            antennaDelay,
                                            activityCode,
                                            activityParameter,
                                            anchorCount
                                          );
                                      } else {
                                        // Each message names the GlobalStrings element that
                                        // failed, so the user can find the bad tag in the file.
                                        parseError = true;
                                        message = "RangeConfiguration ... parse error (" + GlobalStrings.AnchorCount + ")";
                                      }
                                    else {
                                      parseError = true;
                                      message = "RangeConfiguration ... parse error (" + GlobalStrings.ActivityParameter + ")";
                                    }
                                  else {
                                    parseError = true;
                                    message = "RangeConfiguration ... parse error (" + GlobalStrings.ActivityCode + ")";
                                  }
                                else {
                                  parseError = true;
                                  message = "RangeConfiguration ... parse error (" + GlobalStrings.AntennaDelay + ")";
                                }
                              else {
                                parseError = true;
                                message = "RangeConfiguration ... parse error (" + GlobalStrings.ResponseRxToTxDelay + ")";
                              }
                            else {
                              parseError = true;
                              message = "RangeConfiguration ... parse error (" + GlobalStrings.BlinkTxToRxDelay + ")";
                            }
                          else {
                            parseError = true;
                            message = "RangeConfiguration ... parse error (" + GlobalStrings.PollTxToRxDelay + ")";
                          }
                        else {
                          parseError = true;
                          message = "RangeConfiguration ... parse error (" + GlobalStrings.BlinkRepetitions + ")";
                        }
                      else {
                        parseError = true;
                        message = "RangeConfiguration ... parse error (" + GlobalStrings.RangeRepetitions + ")";
                      }
                    else {
                      parseError = true;
                      message = "RangeConfiguration ... parse error (" + GlobalStrings.FinalToPollDelay + ")";
                    }
                  else {
                    parseError = true;
                    message = "RangeConfiguration ... parse error (" + GlobalStrings.RangeInitToPollDelay + ")";
                  }
                else {
                  parseError = true;
                  message = "RangeConfiguration ... parse error (" + GlobalStrings.DiscoveryTimeout + ")";
                }
              else {
                parseError = true;
                message = "RangeConfiguration ... parse error (" + GlobalStrings.ChannelMode + ")";
              }
            }
          }
          // Colors are parsed only if everything above succeeded. A missing Colors container is
          // skipped silently.
          if (!parseError) {
            var colors = xmlRoot.SelectSingleNode(GlobalStrings.Colors)?.SelectNodes(GlobalStrings.Color);
            if (colors != null) {
              foreach (XmlNode color in colors.OfType<XmlNode>().TakeWhile(_ => !parseError)) {
                // Each color needs a byte Index attribute plus R, G and B child bytes from 0 to
                // 255. Nothing here checks for repeated indices.
                if (byte.TryParse(color.Attributes?[GlobalStrings.Index]?.InnerText, out var index))
                  if (byte.TryParse(color.SelectSingleNode(GlobalStrings.R)?.InnerText, out var r))
                    if (byte.TryParse(color.SelectSingleNode(GlobalStrings.G)?.InnerText, out var g))
                      if (byte.TryParse(color.SelectSingleNode(GlobalStrings.B)?.InnerText, out var b)) {
                        // Each valid color is added as soon as it parses, so colors before a
                        // failing entry remain in transponderInfo.Colors.
                        transponderInfo.Colors.Add(
                          (
                            index,
                            r,
                            g,
                            b
                        ));
                      } else {
                        // As in the sections above, the innermost else belongs to the last field
                        // checked, B, and the outer ones to G, R and Index in turn.
                        parseError = true;
                        message = "ColorBrush ... parse error (" + GlobalStrings.B + ")";
                      } 
                    else { 
                      parseError = true;
                      message = "ColorBrush ... parse error (" + GlobalStrings.G + ")";
                    }
                  else {
                    parseError = true;
                    message = "ColorBrush ... parse error (" + GlobalStrings.R + ")";
                  }
                else {
                  parseError = true;
                  message = "ColorBrush ... parse error (" + GlobalStrings.Index + ")";
                }
              }
            }
          }
          // Patterns follow the same scheme: an Index attribute plus six child bytes, with the
          // first bad entry stopping the loop.
          if (!parseError) {
            var patterns = xmlRoot.SelectSingleNode(GlobalStrings.Patterns)?.SelectNodes(GlobalStrings.Pattern);
            if (patterns != null) {
              foreach (XmlNode pattern in patterns.OfType<XmlNode>().TakeWhile(_ => !parseError)) { 
                // Rise, on-hold, fall and off durations, luminosity and iterations must each fit
                // in a byte. A value such as "300" fails and reports that element.
                if (byte.TryParse(pattern.Attributes?[GlobalStrings.Index]?.InnerText, out var index))
                  if (byte.TryParse(pattern.SelectSingleNode(GlobalStrings.RiseDuration)?.InnerText, out var riseDuration))
                    if (byte.TryParse(pattern.SelectSingleNode(GlobalStrings.OnHoldDuration)?.InnerText, out var onHoldDuration))
                      if (byte.TryParse(pattern.SelectSingleNode(GlobalStrings.FallDuration)?.InnerText, out var fallDuration))
                        if (byte.TryParse(pattern.SelectSingleNode(GlobalStrings.OffDuration)?.InnerText, out var offDuration))
                          if (byte.TryParse(pattern.SelectSingleNode(GlobalStrings.Luminosity)?.InnerText, out var luminosity))
                            if (byte.TryParse(pattern.SelectSingleNode(GlobalStrings.Iterations)?.InnerText, out var iterations)) {
                              // Tuple order must match the Patterns element type: the index first,
                              // then the six values in the order they were parsed.
                              transponderInfo.Patterns.Add(
                                (
                                  index,
                                  riseDuration,
                                  onHoldDuration,
                                  fallDuration,
                                  offDuration,
                                  luminosity,
                                  iterations
                              ));
                            } else {
                              // The innermost else matches Iterations, the last field parsed. The
                              // branches after it step back to Index.
                              parseError = true;
                              message = "Pattern ... parse error (" + GlobalStrings.Iterations + ")";
                            }
                          else { 
                            parseError = true;
                            message = "Pattern ... parse error (" + GlobalStrings.Luminosity + ")";
                          }
                        else {
                          parseError = true;
                          message = "Pattern ... parse error (" + GlobalStrings.OffDuration + ")";
                        }
                      else {
                        parseError = true;
                        message = "Pattern ... parse error (" + GlobalStrings.FallDuration + ")";
                      }
                    else {
                      parseError = true;
                      message = "Pattern ... parse error (" + GlobalStrings.OnHoldDuration + ")";
                    }
                  else {
                    parseError = true;
                    message = "Pattern ... parse error (" + GlobalStrings.RiseDuration + ")";
                  }
                else {
                  parseError = true;
                  message = "Pattern ... parse error (" + GlobalStrings.Index + ")";
                }
              }
            }
          }
          // A single TransponderConfiguration node is optional. When it is present, all seven
          // fields are required.
          if (!parseError) {
            var transponderConfiguration = xmlRoot.SelectSingleNode(GlobalStrings.TransponderConfiguration);
            if (transponderConfiguration != null) {
              // Zone, trigger, sensitivity and movement events are bytes, the no-movement duration
              // is a ushort, and the timer value is a uint.
              if (byte.TryParse(transponderConfiguration.SelectSingleNode(GlobalStrings.ZoneNumber)?.InnerText, out var zoneNumber))
                if (byte.TryParse(transponderConfiguration.SelectSingleNode(GlobalStrings.RangingTrigger)?.InnerText, out var rangingTrigger))
                  if (byte.TryParse(transponderConfiguration.SelectSingleNode(GlobalStrings.Sensitivity)?.InnerText, out var sensitivity))
                    if (byte.TryParse(transponderConfiguration.SelectSingleNode(GlobalStrings.AccelerationMinimumMovementEvents)?.InnerText, out var accelerationMinimumMovementEvents))
                      if (ushort.TryParse(transponderConfiguration.SelectSingleNode(GlobalStrings.AccelerationMinimumNoMovementDuration)?.InnerText, out var accelerationMinimumNoMovementDuration))
                        if (uint.TryParse(transponderConfiguration.SelectSingleNode(GlobalStrings.TimerValue)?.InnerText, out var timerValue))
                          if (byte.TryParse(transponderConfiguration.SelectSingleNode(GlobalStrings.HeartbeatEnabled)?.InnerText, out var heartBeatEnabled)) {
                            // Assigned in one step, so a partial parse never changes the stored
                            // TransponderConfiguration.
                            transponderInfo.TransponderConfiguration = (
                              zoneNumber,
                              rangingTrigger,
                              sensitivity,
                              accelerationMinimumMovementEvents,
                              accelerationMinimumNoMovementDuration,
                              timerValue,
                              heartBeatEnabled > byte.MinValue
                            );
                          } else {
                            // The innermost else matches HeartbeatEnabled. The outer ones match
                            // the earlier fields in reverse order.
                            parseError = true;
                            message = "TransponderConfiguration ... parse error (" + GlobalStrings.HeartbeatEnabled + ")";
                          }
                        else {
                          parseError = true;
                          message = "TransponderConfiguration ... parse error (" + GlobalStrings.TimerValue + ")";
                        }
                      else {
                        parseError = true;
                        message = "TransponderConfiguration ... parse error (" + GlobalStrings.AccelerationMinimumNoMovementDuration + ")";
                      }
                    else {
                      parseError = true;
                      message = "TransponderConfiguration ... parse error (" + GlobalStrings.AccelerationMinimumMovementEvents + ")";
                    }
                  else {
                    parseError = true;
                    message = "TransponderConfiguration ... parse error (" + GlobalStrings.Sensitivity + ")";
                  }
                else {
                  parseError = true;
                  message = "TransponderConfiguration ... parse error (" + GlobalStrings.RangingTrigger + ")";
                }
              else {
                parseError = true;
                message = "TransponderConfiguration ... parse error (" + GlobalStrings.ZoneNumber + ")";
              }
            }
          }
          // Voltage levels are read last. The level name is in an attribute and the numeric
          // threshold is in the element text.
          if (!parseError) {
            var voltageLevelValues = xmlRoot.SelectSingleNode(GlobalStrings.VoltageLevelValues)?.SelectNodes(GlobalStrings.VoltageLevelValue);
            if (voltageLevelValues != null) {
              foreach (XmlNode voltageLevelValue in voltageLevelValues.OfType<XmlNode>().TakeWhile(_ => !parseError)) {
                // The first else below binds to the ushort parse and the second to the enum parse.
                // So a bad number reports VoltageLevelValue, and a bad or missing attribute
                // reports VoltageLevel.
                if (Enum.TryParse(voltageLevelValue.Attributes?[GlobalStrings.VoltageLevel]?.InnerText, out tVoltageLevel voltageLevel))
                  if (ushort.TryParse(voltageLevelValue.InnerText, out var value))
                    switch (voltageLevel) {
                    // Only the three listed levels are stored. Other tVoltageLevel values parse
                    // without error but are dropped, and a repeated level overwrites the earlier
                    // value.
                    case tVoltageLevel.KSR_VOLTAGE_LEVEL_EMPTY:
                      transponderInfo.VoltageLevelValueEmpty = value;
                      break;
                    case tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING:
                      transponderInfo.VoltageLevelValueWarning = value;
                      break;
                    case tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL:
                      transponderInfo.VoltageLevelValueFull = value;
                      break;
                  }
                else {
                  // The message names the VoltageLevelValue element because the failing part is
                  // its text, which must be a number from 0 to 65535.
                  parseError = true;
                  message = "VoltageLevelValue ... parse error (" + GlobalStrings.VoltageLevelValue + ")";
                }
                else {
                  parseError = true;
                  message = "VoltageLevelValue ... parse error (" + GlobalStrings.VoltageLevel + ")";
                }
              }
            }
          }
        } else {
          // Reached only when Load succeeded but produced no document element.
          parseError = true;
          message = "XmlRoot == null";
        }
      } catch(Exception ex) {
        // Any exception, whether from loading, from an XPath evaluation or from the collection Add
        // calls, becomes an error result carrying the exception text. Nothing is rethrown.
        parseError = true;
        message = ex.Message;
      }
      // Returns (false, empty string) on full success. On the first failure it returns (true,
      // message), and transponderInfo may already hold data from the sections and entries parsed
      // before it.
      return (parseError, message);
    }

    #endregion
  }
}
