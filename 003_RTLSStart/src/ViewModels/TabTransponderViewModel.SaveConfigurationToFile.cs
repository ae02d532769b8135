/*
 * Reads the stored settings and counters of transponders over a data channel and writes each
 * transponder's values to its own XML file. First it remembers the ranging role read without a
 * relay and drains stale data-channel answers. Then it opens the channel for _transponderMAC and
 * polls the answer queue until the run is canceled. Each answer drives a fixed chain of relayed
 * reads into a TransponderInfoClass. After that chain, the open request is repeated with
 * DisableMAC, the file is written and the remembered ranging role is set again. Progress is shown
 * through the glow state, SaveConfigurationToFileStatus and StatusClass messages published on the
 * event aggregator.
 */
using Caliburn.Micro;
using Effects;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Globals;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace RTLSStart.ViewModels
{
    internal partial class TabTransponderViewModel : TabViewModelClass, IHandle<MessageClass>, Interfaces.IDeactivateViewModel
    {
        #region transponder

        #region SaveConfigurationToFile

        /// <summary>
        /// Reads the configuration of every transponder that answers on the data channel and saves it to an XML file
        /// </summary>
        /// <param name="fileNameTemplate">file name, "$$$" is replaced by the MAC of the transponder</param>
        /// <returns></returns>
        private async Task SaveConfigurationToFileTask( string fileNameTemplate )
        {
            // keep the current value of RangingRole so that it can be set after saving the configuration
            var rangingRoleDW1000 = default( tRangingRole? );

            // The ranging role is read first and without a relay (null), so it can be written back
            // after each transponder has been handled. Only a fully successful answer fills
            // rangingRoleDW1000: no error code, no timeout and a NoError flag. On any failure it
            // stays null, and the restore step inside the loop is skipped entirely.
            var answerRangingRoleDW1000 = await RTLSFunctions.GetRangingRoleDW1000ATask( null );
            if ( answerRangingRoleDW1000.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !answerRangingRoleDW1000.Timeout && answerRangingRoleDW1000.Result.KSRResultFlag == tKSRResultFlag.NoError )
            {
                rangingRoleDW1000 = answerRangingRoleDW1000.Result.RangingRole;
            }

            // discard answers that are left over
            while ( !RTLSFunctions.ResultsOpenTransponderDataChannelASync.IsEmpty )
            {
                // Answers already waiting in ResultsOpenTransponderDataChannelASync are dequeued
                // and dropped until IsEmpty reports true. The polling loop below treats every
                // dequeued item as a transponder that answered the open request sent next. A
                // leftover from an earlier run would otherwise be read and saved as if it were a
                // fresh transponder.
                RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue( out _ );
            }

            // Asks DW1000A to open the data channel to _transponderMAC without a relay. This
            // awaited answer only tells whether the request itself succeeded. The transponders
            // that respond arrive later as items in ResultsOpenTransponderDataChannelASync, which
            // the loop below polls. When _transponderMAC equals BroadcastMAC, the loop keeps
            // collecting such items instead of stopping after the first.
            var answerOpenTransponderDataChannel = await RTLSFunctions.OpenTransponderDataChannelTask( tDW1000Number.DW1000A, this._transponderMAC, null );

            // The three checks below run in a fixed order: transport error code, then timeout,
            // then the device's result flag. Each failure sets the glow to Error, publishes an
            // Error status and returns before the loop starts. None of these paths reaches the
            // final DisableMAC request or the Stopped status at the end of the method.
            if ( answerOpenTransponderDataChannel.KSRErrorCode != tKSRErrorCode.KSREC_NoError )
            {
                this.StartSaveConfigurationToFileGlowState = GlowBehavior.GlowState.Error;
                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( $"OpenTransponderDataChannel ... error ({answerOpenTransponderDataChannel.KSRErrorCode})", Classes.StatusClass.EnumType.Error ) );
                return;
            }

            // Timeout is tested only after the error code, so a reply that failed with an error
            // code is reported as that error even if Timeout is also set.
            if ( answerOpenTransponderDataChannel.Timeout )
            {
                this.StartSaveConfigurationToFileGlowState = GlowBehavior.GlowState.Error;
                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( "OpenTransponderDataChannel ... timeout", Classes.StatusClass.EnumType.Error ) );
                return;
            }

            // Here the request got through but the reply carried a result flag other than NoError;
            // the flag's name goes into the status text.
            if ( answerOpenTransponderDataChannel.Result.KSRResultFlag != tKSRResultFlag.NoError )
            {
                this.StartSaveConfigurationToFileGlowState = GlowBehavior.GlowState.Error;
                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( $"OpenTransponderDataChannel ... error ({answerOpenTransponderDataChannel.Result.KSRResultFlag})", Classes.StatusClass.EnumType.Error ) );
                return;
            }

            // From here the run is live: the glow switches to Active and the status reads Started.
            // This method sets no other glow state after this point.
            this.StartSaveConfigurationToFileGlowState = GlowBehavior.GlowState.Active;
            this.SaveConfigurationToFileStatus = "Started";
            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( "OpenTransponderDataChannel ... successful", Classes.StatusClass.EnumType.Info ) );

            // The loop continues as long as _saveConfigurationToFileIsCanceled is false. An empty
            // queue costs one 100 ms delay per pass, so a new answer is picked up within about a
            // tenth of a second. There is no overall time limit: a broadcast run keeps polling
            // until the cancel flag is set.
            while ( !this._saveConfigurationToFileIsCanceled )
            {
                if ( !RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue( out var openTransponderDataChannel ) )
                {
                    await Task.Delay( 100 );
                    continue;
                }

                // A new TransponderInfoClass is built from the answer's destination address for
                // every answer, so values never carry over between transponders. It collects
                // everything read below, the XML writer serializes it, and its MAC64 fills the
                // file name.
                var transponderInfo = new TransponderInfoClass( openTransponderDataChannel.Transponder.stDestinationAddress );
                // The status names both the transponder that answered and the relay it came
                // through, each formatted with ToString(" ").
                this.SaveConfigurationToFileStatus = $"SaveConfigurationToFile ... for {openTransponderDataChannel.Transponder.stDestinationAddress.ToString( " " )} via {openTransponderDataChannel.Transponder.stRelayAddress.ToString( " " )}";
                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );

                // Only answers whose result flag is NoError are read and saved. Other answers skip
                // the reads, the file and the done or canceled handling. They still fall through
                // to the ranging-role restore below before the loop polls again.
                if ( openTransponderDataChannel.KSRResultFlag == tKSRResultFlag.NoError )
                {
                    // error is shared by all the read steps that follow, and each step runs only
                    // while it is false. A step sets it on an error code, a timeout, or a result
                    // flag other than ReceiverOff. A ReceiverOff flag is still published as an
                    // Error status, but it leaves error false, so that value simply stays unfilled
                    // and the chain goes on.
                    bool error = false;
                    // The relay is built from the answer's relay and destination addresses. Every
                    // read below is sent with it, so all requests use the addresses taken from
                    // this one answer.
                    var relay = new tRelay( null, openTransponderDataChannel.Transponder.stRelayAddress, openTransponderDataChannel.Transponder.stDestinationAddress );

                    // info
                    {
                        // First read of the chain: firmware information. Its nested checks follow
                        // the pattern every later step repeats: error code, then timeout, then
                        // result flag, each branch publishing an Info or Error status.
                        var answerGetInfo = await RTLSFunctions.GetInfoTask( relay );

                        if ( answerGetInfo.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                        {
                            if ( !answerGetInfo.Timeout )
                            {
                                if ( answerGetInfo.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                {
                                    // FirmwareVersionHighLowSub packs three parts into one value.
                                    // Shifting by 24 and casting to byte keeps bits 24 to 31 as
                                    // the high part. Shifting by 16 and casting to byte keeps bits
                                    // 16 to 23 as the low part. The ushort cast keeps bits 0 to 15
                                    // as the sub part. Example: 0x010A0005 gives High 1, Low 10
                                    // and Sub 5.
                                    transponderInfo.FirmwareVersionHigh = (byte)( answerGetInfo.Result.FirmwareVersionHighLowSub >> 24 );
                                    transponderInfo.FirmwareVersionLow = (byte)( answerGetInfo.Result.FirmwareVersionHighLowSub >> 16 );
                                    transponderInfo.FirmwareVersionSub = (ushort)answerGetInfo.Result.FirmwareVersionHighLowSub;
                                    // The build number is stored as returned and is appended
                                    // unpadded in the file's FirmwareVersion text.
                                    transponderInfo.FirmwareVersionBuild = answerGetInfo.Result.FirmwareVersionBuild;
                                    this.SaveConfigurationToFileStatus = "GetInfo ... successful";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                }
                                else
                                {
                                    // Because error is assigned from this comparison, a
                                    // ReceiverOff reply leaves it false and the chain continues
                                    // without firmware data. The FirmwareVersion element is then
                                    // written from the fields as TransponderInfoClass left them.
                                    error = answerGetInfo.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                    this.SaveConfigurationToFileStatus = $"GetInfo ... error ({answerGetInfo.Result.KSRResultFlag})";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                // A timeout or an error code other than KSREC_NoError sets error,
                                // so no later read runs for this transponder. The file is still
                                // written afterwards with whatever was collected so far.
                                error = true;
                                this.SaveConfigurationToFileStatus = "GetInfo ... timeout";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                        else
                        {
                            error = true;
                            this.SaveConfigurationToFileStatus = $"GetInfo ... error ({answerGetInfo.KSRErrorCode})";
                            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                        }
                    }

                    // Each later step starts only if no earlier step set error. There is no early
                    // exit, so after a hard failure the remaining blocks are passed over one by
                    // one until the DisableMAC request at the end of this branch.
                    if ( !error )
                    {
                        // This ranging role is read through the relay from the transponder that
                        // answered. It is different from the unrelayed read at the start, which is
                        // kept only for the restore.
                        var answerGetRangingRole = await RTLSFunctions.GetRangingRoleDW1000ATask( relay );

                        if ( answerGetRangingRole.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                        {
                            if ( !answerGetRangingRole.Timeout )
                            {
                                if ( answerGetRangingRole.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                {
                                    // The role is stored as a byte and is written to the file as
                                    // that number, not as an enum name.
                                    transponderInfo.RangingRole = (byte)answerGetRangingRole.Result.RangingRole;
                                    this.SaveConfigurationToFileStatus = "GetRangingRole ... successful";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                }
                                else
                                {
                                    error = answerGetRangingRole.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                    this.SaveConfigurationToFileStatus = $"GetRangingRole ... error ({answerGetRangingRole.Result.KSRResultFlag})";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = "GetRangingRole ... timeout";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                        else
                        {
                            error = true;
                            this.SaveConfigurationToFileStatus = $"GetRangingRole ... error ({answerGetRangingRole.KSRErrorCode})";
                            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                        }
                    }

                    if ( !error )
                    {
                        // Serial number is read only if the info and ranging-role steps left error
                        // false.
                        var answerGetSerialNumber = await RTLSFunctions.GetSerialNumberTask( relay );

                        if ( answerGetSerialNumber.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                        {
                            if ( !answerGetSerialNumber.Timeout )
                            {
                                if ( answerGetSerialNumber.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                {
                                    // The serial number is kept as returned and becomes the text
                                    // of the SerialNumber element.
                                    transponderInfo.SerialNumber = answerGetSerialNumber.Result.SerialNumber;
                                    this.SaveConfigurationToFileStatus = "GetSerialNumber ... successful";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                }
                                else
                                {
                                    error = answerGetSerialNumber.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                    this.SaveConfigurationToFileStatus = $"GetSerialNumber ... error ({answerGetSerialNumber.Result.KSRResultFlag})";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = "GetSerialNumber ... timeout";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                        else
                        {
                            error = true;
                            this.SaveConfigurationToFileStatus = $"GetSerialNumber ... error ({answerGetSerialNumber.KSRErrorCode})";
                            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                        }
                    }

                    if ( !error )
                    {
                        // Type number is the last identity value read. After it, the chain moves
                        // on to the per-channel-mode radio settings.
                        var answerGetTypeNumber = await RTLSFunctions.GetTypeNumberTask( relay );

                        if ( answerGetTypeNumber.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                        {
                            if ( !answerGetTypeNumber.Timeout )
                            {
                                if ( answerGetTypeNumber.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                {
                                    // Stored unchanged and written as the TypeNumber element text.
                                    transponderInfo.TypeNumber = answerGetTypeNumber.Result.TypeNumber;
                                    this.SaveConfigurationToFileStatus = "GetTypeNumber ... successful";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                }
                                else
                                {
                                    error = answerGetTypeNumber.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                    this.SaveConfigurationToFileStatus = $"GetTypeNumber ... error ({answerGetTypeNumber.Result.KSRResultFlag})";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = "GetTypeNumber ... timeout";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                        else
                        {
                            error = true;
                            this.SaveConfigurationToFileStatus = $"GetTypeNumber ... error ({answerGetTypeNumber.KSRErrorCode})";
                            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                        }
                    }

                    if ( !error )
                    {
                        // for all channel modes
                        var channelModesEnumerable = Enum.GetValues( typeof( tChannelMode ) ).Cast<tChannelMode>().TakeWhile( channelMode => channelMode != tChannelMode.undefined && !error );
                        // Enum.GetValues lists the tChannelMode values in ascending numeric order.
                        // TakeWhile stops at the first value equal to undefined, so only the modes
                        // before it are visited. The query is lazy and its lambda captures error,
                        // so the condition is re-checked before each mode. Once a step inside the
                        // loop sets error, the next mode is never started.
                        foreach ( var channelMode in channelModesEnumerable )
                        {
                            // Both powers start as null for each mode and stay null if their read
                            // fails. The configuration entry below can still be stored with a
                            // power missing, and the writer then omits that CalibrationTxPower
                            // element.
                            uint? txPowerLocalisation = default;
                            uint? txPowerPartner = default;

                            // Reads the calibrated transmit power of DW1000A for this channel
                            // mode, with DW1000B read next. Within one mode the three reads do not
                            // test error before starting, so all three are sent even if an earlier
                            // one failed. error only prevents the next mode and the steps after
                            // this loop.
                            var answerTxPowerLocalisation = await RTLSFunctions.DW1000GetCalibrationTxPowerTask( tDW1000Number.DW1000A, channelMode, relay );

                            if ( answerTxPowerLocalisation.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                            {
                                if ( !answerTxPowerLocalisation.Timeout )
                                {
                                    if ( answerTxPowerLocalisation.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                    {
                                        txPowerLocalisation = answerTxPowerLocalisation.Result.TxPower;
                                        this.SaveConfigurationToFileStatus = $"DW1000GetCalibrationTxPower({tDW1000Number.DW1000A}, {channelMode}) ... successful";
                                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                    }
                                    else
                                    {
                                        error = answerTxPowerLocalisation.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                        this.SaveConfigurationToFileStatus = $"DW1000GetCalibrationTxPower({tDW1000Number.DW1000A}, {channelMode}) ... error ({answerTxPowerLocalisation.Result.KSRResultFlag})";
                                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                    }
                                }
                                else
                                {
                                    error = true;
                                    this.SaveConfigurationToFileStatus = $"DW1000GetCalibrationTxPower({tDW1000Number.DW1000A}, {channelMode}) ... timeout";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = $"DW1000GetCalibrationTxPower({tDW1000Number.DW1000A}, {channelMode}) ... error ({answerTxPowerLocalisation.KSRErrorCode})";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }

                            // Same read for DW1000B; a success fills txPowerPartner, which becomes
                            // the third item of the stored entry.
                            var answerTxPowerPartner = await RTLSFunctions.DW1000GetCalibrationTxPowerTask( tDW1000Number.DW1000B, channelMode, relay );

                            if ( answerTxPowerPartner.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                            {
                                if ( !answerTxPowerPartner.Timeout )
                                {
                                    if ( answerTxPowerPartner.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                    {
                                        txPowerPartner = answerTxPowerPartner.Result.TxPower;
                                        this.SaveConfigurationToFileStatus = $"DW1000GetCalibrationTxPower({tDW1000Number.DW1000B}, {channelMode}) ... successful";
                                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                    }
                                    else
                                    {
                                        error = answerTxPowerPartner.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                        this.SaveConfigurationToFileStatus = $"DW1000GetCalibrationTxPower({tDW1000Number.DW1000B}, {channelMode}) ... error ({answerTxPowerPartner.Result.KSRResultFlag})";
                                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                    }
                                }
                                else
                                {
                                    error = true;
                                    this.SaveConfigurationToFileStatus = $"DW1000GetCalibrationTxPower({tDW1000Number.DW1000B}, {channelMode}) ... timeout";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = $"DW1000GetCalibrationTxPower({tDW1000Number.DW1000B}, {channelMode}) ... error ({answerTxPowerPartner.KSRErrorCode})";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }

                            // The radio configuration for this mode is read last, and only its
                            // success adds an entry to DW1000Configurations. A failed read here
                            // drops the mode from the file even when both powers were read.
                            var answerGetDW1000Configuration = await RTLSFunctions.GetDW1000ConfigurationTask( channelMode, relay );

                            if ( answerGetDW1000Configuration.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                            {
                                if ( !answerGetDW1000Configuration.Timeout )
                                {
                                    if ( answerGetDW1000Configuration.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                    {
                                        // Tuple order matters because the writer reads entries
                                        // back by position. Item1 is the mode as a byte, and Item2
                                        // and Item3 are the DW1000A and DW1000B powers. Item4 to
                                        // Item13 are the radio settings in the order listed. Item1
                                        // itself is never written: the file's Index attribute is
                                        // the list position instead.
                                        transponderInfo.DW1000Configurations.Add( ( (byte)channelMode,
                                                                                    txPowerLocalisation,
                                                                                    txPowerPartner,
                                                                                    answerGetDW1000Configuration.Result.ChannelNumber,
                                                                                    answerGetDW1000Configuration.Result.PulseRepetitionFrequency,
                                                                                    answerGetDW1000Configuration.Result.TxPreambleLength,
                                                                                    answerGetDW1000Configuration.Result.PreambleAcquisitionChunkSize,
                                                                                    answerGetDW1000Configuration.Result.TxPreambleCode,
                                                                                    answerGetDW1000Configuration.Result.RxPreambleCode,
                                                                                    answerGetDW1000Configuration.Result.SFD,
                                                                                    answerGetDW1000Configuration.Result.DataRate,
                                                                                    answerGetDW1000Configuration.Result.PHRMode,
                                                                                    answerGetDW1000Configuration.Result.SFDTimeout ) );
                                        this.SaveConfigurationToFileStatus = $"GetDW1000Configuration({channelMode}) ... successful";
                                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                    }
                                    else
                                    {
                                        error = answerGetDW1000Configuration.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                        this.SaveConfigurationToFileStatus = $"GetDW1000Configuration({channelMode}) ... error ({answerGetDW1000Configuration.Result.KSRResultFlag})";
                                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                    }
                                }
                                else
                                {
                                    error = true;
                                    this.SaveConfigurationToFileStatus = $"GetDW1000Configuration({channelMode}) ... timeout";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = $"GetDW1000Configuration({channelMode}) ... error ({answerGetDW1000Configuration.KSRErrorCode})";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                    }

                    if ( !error )
                    {
                        // The range configuration is read once, through DW1000A, and not per
                        // channel mode. Its thirteen values are stored as one tuple, and the tuple
                        // being set is what makes the writer emit the RangeConfiguration element.
                        var answerGetRangeConfiguration = await RTLSFunctions.GetRangeConfigurationDW1000ATask( relay );

                        if ( answerGetRangeConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                        {
                            if ( !answerGetRangeConfiguration.Timeout )
                            {
                                if ( answerGetRangeConfiguration.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                {
                                    // ChannelMode is cast to byte, so the file holds the mode's
                                    // number; the remaining twelve items keep the order listed
                                    // here for the writer.
                                    transponderInfo.RangeConfiguration = ( (byte)answerGetRangeConfiguration.Result.ChannelMode,
                                                                           answerGetRangeConfiguration.Result.DiscoveryTimeout,
                                                                           answerGetRangeConfiguration.Result.RangeInitToPollDelay,
                                                                           answerGetRangeConfiguration.Result.FinalToPollDelay,
                                                                           answerGetRangeConfiguration.Result.RangeRepetitions,
                                                                           answerGetRangeConfiguration.Result.BlinkRepetitions,
                                                                           answerGetRangeConfiguration.Result.PollTxToRxDelay,
                                                                           answerGetRangeConfiguration.Result.BlinkTxToRxDelay,
                                                                           answerGetRangeConfiguration.Result.ResponseRxToTxDelay,
                                                                           answerGetRangeConfiguration.Result.AntennaDelay,
                                                                           answerGetRangeConfiguration.Result.ActivityCode,
                                                                           answerGetRangeConfiguration.Result.ActivityParameter,
                                                                           answerGetRangeConfiguration.Result.AnchorCount );
                                    this.SaveConfigurationToFileStatus = "GetRangeConfiguration ... successful";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                }
                                else
                                {
                                    error = answerGetRangeConfiguration.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                    this.SaveConfigurationToFileStatus = $"GetRangeConfiguration ... error ({answerGetRangeConfiguration.Result.KSRResultFlag})";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = "GetRangeConfiguration ... timeout";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                        else
                        {
                            error = true;
                            this.SaveConfigurationToFileStatus = $"GetRangeConfiguration ... error ({answerGetRangeConfiguration.KSRErrorCode})";
                            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                        }
                    }

                    if ( !error )
                    {
                        // Eight LED slots, indices 0 to 7, are read. The loop condition also tests
                        // error, so a hard failure on one LED stops the rest. A ReceiverOff reply
                        // skips that LED without adding an entry.
                        for ( byte ledIndex = 0; ledIndex < 8 && !error; ledIndex++ )
                        {
                            var answerGetColor = await RTLSFunctions.GetColorTask( ledIndex, relay );

                            if ( answerGetColor.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                            {
                                if ( !answerGetColor.Timeout )
                                {
                                    if ( answerGetColor.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                    {
                                        // Each entry keeps its ledIndex as Item1, but the writer
                                        // numbers entries by list position. Example: if LED 2
                                        // answers ReceiverOff, LEDs 0, 1 and 3 to 7 are stored,
                                        // and LED 3 is written with Index 2.
                                        transponderInfo.Colors.Add( ( ledIndex, answerGetColor.Result.ColorR, answerGetColor.Result.ColorG, answerGetColor.Result.ColorB ) );
                                        this.SaveConfigurationToFileStatus = $"GetLEDColorConfiguration({ledIndex}) ... successful";
                                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                    }
                                    else
                                    {
                                        error = answerGetColor.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                        this.SaveConfigurationToFileStatus = $"GetLEDColorConfiguration({ledIndex}) ... error ({answerGetColor.Result.KSRResultFlag})";
                                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                    }
                                }
                                else
                                {
                                    error = true;
                                    this.SaveConfigurationToFileStatus = $"GetLEDColorConfiguration({ledIndex}) ... timeout";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = $"GetLEDColorConfiguration({ledIndex}) ... error ({answerGetColor.KSRErrorCode})";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                    }

                    if ( !error )
                    {
                        // Patterns use the same eight-slot loop and the same skip and stop rules
                        // as the colors above.
                        for ( byte ledIndex = 0; ledIndex < 8 && !error; ledIndex++ )
                        {
                            var answerGetPattern = await RTLSFunctions.GetPatternTask( ledIndex, relay );

                            if ( answerGetPattern.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                            {
                                if ( !answerGetPattern.Timeout )
                                {
                                    if ( answerGetPattern.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                    {
                                        // Items 2 to 7 are written in this order as RiseDuration,
                                        // OnHoldDuration, FallDuration, OffDuration, Luminosity
                                        // and Iterations.
                                        transponderInfo.Patterns.Add( ( ledIndex,
                                                                        answerGetPattern.Result.RiseDuration,
                                                                        answerGetPattern.Result.OnHoldDuration,
                                                                        answerGetPattern.Result.FallDuration,
                                                                        answerGetPattern.Result.OffDuration,
                                                                        answerGetPattern.Result.Luminosity,
                                                                        answerGetPattern.Result.Iterations ) );
                                        this.SaveConfigurationToFileStatus = $"GetLEDPatternConfiguration({ledIndex}) ... successful";
                                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                    }
                                    else
                                    {
                                        error = answerGetPattern.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                        this.SaveConfigurationToFileStatus = $"GetLEDPatternConfiguration({ledIndex}) ... error ({answerGetPattern.Result.KSRResultFlag})";
                                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                    }
                                }
                                else
                                {
                                    error = true;
                                    this.SaveConfigurationToFileStatus = $"GetLEDPatternConfiguration({ledIndex}) ... timeout";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = $"GetLEDPatternConfiguration({ledIndex}) ... error ({answerGetPattern.KSRErrorCode})";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                    }

                    if ( !error )
                    {
                        // Seven transponder settings are read together and stored as one tuple.
                        // Setting that tuple is what lets the writer emit the
                        // TransponderConfiguration element.
                        var answerGetTransponderConfiguration = await RTLSFunctions.GetTransponderConfigurationTask( relay );

                        if ( answerGetTransponderConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                        {
                            if ( !answerGetTransponderConfiguration.Timeout )
                            {
                                if ( answerGetTransponderConfiguration.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                {
                                    // HeartbeatEnabled, Item7, is a bool and is later written as 1
                                    // or 0; the other six items are written with ToString().
                                    transponderInfo.TransponderConfiguration = ( answerGetTransponderConfiguration.Result.ZoneNumber,
                                                                                 answerGetTransponderConfiguration.Result.RangingTrigger,
                                                                                 answerGetTransponderConfiguration.Result.Sensitivity,
                                                                                 answerGetTransponderConfiguration.Result.AccelerationMinimumMovementEvents,
                                                                                 answerGetTransponderConfiguration.Result.AccelerationMinimumNoMovementDuration,
                                                                                 answerGetTransponderConfiguration.Result.TimerValue,
                                                                                 answerGetTransponderConfiguration.Result.HeartbeatEnabled );
                                    this.SaveConfigurationToFileStatus = "GetTransponderConfiguration ... successful";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                }
                                else
                                {
                                    error = answerGetTransponderConfiguration.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                    this.SaveConfigurationToFileStatus = $"GetTransponderConfiguration ... error ({answerGetTransponderConfiguration.Result.KSRResultFlag})";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = "GetTransponderConfiguration ... timeout";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                        else
                        {
                            error = true;
                            this.SaveConfigurationToFileStatus = $"GetTransponderConfiguration ... error ({answerGetTransponderConfiguration.KSRErrorCode})";
                            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                        }
                    }

                    if ( !error )
                    {
                        // The reads that follow each fill a single field: hardware ID, voltage,
                        // and the localisation and ranging counters. The writer emits all four
                        // fields whether or not their read succeeded.
                        var answerGetHardwareID = await RTLSFunctions.GetHardwareIDTask( relay );

                        if ( answerGetHardwareID.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                        {
                            if ( !answerGetHardwareID.Timeout )
                            {
                                if ( answerGetHardwareID.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                {
                                    transponderInfo.HardwareID = answerGetHardwareID.Result.HardwareID;
                                    this.SaveConfigurationToFileStatus = "GetHardwareID ... successful";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                }
                                else
                                {
                                    error = answerGetHardwareID.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                    this.SaveConfigurationToFileStatus = $"GetHardwareID ... error ({answerGetHardwareID.Result.KSRResultFlag})";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = "GetHardwareID ... timeout";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                        else
                        {
                            error = true;
                            this.SaveConfigurationToFileStatus = $"GetHardwareID ... error ({answerGetHardwareID.KSRErrorCode})";
                            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                        }
                    }

                    if ( !error )
                    {
                        // The voltage is stored in one field and written as the Voltage element
                        // text.
                        var answerGetVoltage = await RTLSFunctions.GetVoltageTask( relay );

                        if ( answerGetVoltage.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                        {
                            if ( !answerGetVoltage.Timeout )
                            {
                                if ( answerGetVoltage.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                {
                                    transponderInfo.Voltage = answerGetVoltage.Result.Voltage;
                                    this.SaveConfigurationToFileStatus = "GetVoltage ... successful";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                }
                                else
                                {
                                    error = answerGetVoltage.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                    this.SaveConfigurationToFileStatus = $"GetVoltage ... error ({answerGetVoltage.Result.KSRResultFlag})";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = "GetVoltage ... timeout";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                        else
                        {
                            error = true;
                            this.SaveConfigurationToFileStatus = $"GetVoltage ... error ({answerGetVoltage.KSRErrorCode})";
                            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                        }
                    }

                    if ( !error )
                    {
                        // The localisation counter is copied as returned; no reset or difference
                        // is computed here.
                        var answerGetLocalisationCounter = await RTLSFunctions.GetLocalisationCounterTask( relay );

                        if ( answerGetLocalisationCounter.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                        {
                            if ( !answerGetLocalisationCounter.Timeout )
                            {
                                if ( answerGetLocalisationCounter.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                {
                                    transponderInfo.LocalisationCounter = answerGetLocalisationCounter.Result.LocalisationCounter;
                                    this.SaveConfigurationToFileStatus = "GetLocalisationCounter ... successful";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                }
                                else
                                {
                                    error = answerGetLocalisationCounter.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                    this.SaveConfigurationToFileStatus = $"GetLocalisationCounter ... error ({answerGetLocalisationCounter.Result.KSRResultFlag})";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = "GetLocalisationCounter ... timeout";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                        else
                        {
                            error = true;
                            this.SaveConfigurationToFileStatus = $"GetLocalisationCounter ... error ({answerGetLocalisationCounter.KSRErrorCode})";
                            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                        }
                    }

                    if ( !error )
                    {
                        // The ranging counter is the last counter read before the voltage level
                        // thresholds.
                        var answerGetRangingCounter = await RTLSFunctions.GetRangingCounterTask( relay );

                        if ( answerGetRangingCounter.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                        {
                            if ( !answerGetRangingCounter.Timeout )
                            {
                                if ( answerGetRangingCounter.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                {
                                    transponderInfo.RangingCounter = answerGetRangingCounter.Result.RangingCounter;
                                    this.SaveConfigurationToFileStatus = "GetRangingCounter ... successful";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                }
                                else
                                {
                                    error = answerGetRangingCounter.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                    this.SaveConfigurationToFileStatus = $"GetRangingCounter ... error ({answerGetRangingCounter.Result.KSRResultFlag})";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = "GetRangingCounter ... timeout";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                        else
                        {
                            error = true;
                            this.SaveConfigurationToFileStatus = $"GetRangingCounter ... error ({answerGetRangingCounter.KSRErrorCode})";
                            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                        }
                    }

                    if ( !error )
                    {
                        // The three voltage level thresholds are read one at a time for EMPTY,
                        // WARNING and FULL, each into its own field. The writer checks HasValue on
                        // these three fields, so a level whose read failed is simply left out of
                        // VoltageLevelValues.
                        var answerGetVoltageLevel = await RTLSFunctions.GetVoltageLevelTask( tVoltageLevel.KSR_VOLTAGE_LEVEL_EMPTY, relay );

                        if ( answerGetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                        {
                            if ( !answerGetVoltageLevel.Timeout )
                            {
                                if ( answerGetVoltageLevel.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                {
                                    transponderInfo.VoltageLevelValueEmpty = answerGetVoltageLevel.Result.VoltageLevelValue;
                                    this.SaveConfigurationToFileStatus = "GetVoltageLevel(Empty) ... successful";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                }
                                else
                                {
                                    error = answerGetVoltageLevel.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                    this.SaveConfigurationToFileStatus = $"GetVoltageLevel(Empty) ... error ({answerGetVoltageLevel.Result.KSRResultFlag})";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = "GetVoltageLevel(Empty) ... timeout";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                        else
                        {
                            error = true;
                            this.SaveConfigurationToFileStatus = $"GetVoltageLevel(Empty) ... error ({answerGetVoltageLevel.KSRErrorCode})";
                            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                        }
                    }

                    if ( !error )
                    {
                        // Second threshold, WARNING, into VoltageLevelValueWarning.
                        var answerGetVoltageLevel = await RTLSFunctions.GetVoltageLevelTask( tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING, relay );

                        if ( answerGetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                        {
                            if ( !answerGetVoltageLevel.Timeout )
                            {
                                if ( answerGetVoltageLevel.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                {
                                    transponderInfo.VoltageLevelValueWarning = answerGetVoltageLevel.Result.VoltageLevelValue;
                                    this.SaveConfigurationToFileStatus = "GetVoltageLevel(Warning) ... successful";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                }
                                else
                                {
                                    error = answerGetVoltageLevel.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                    this.SaveConfigurationToFileStatus = $"GetVoltageLevel(Warning) ... error ({answerGetVoltageLevel.Result.KSRResultFlag})";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = "GetVoltageLevel(Warning) ... timeout";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                        else
                        {
                            error = true;
                            this.SaveConfigurationToFileStatus = $"GetVoltageLevel(Warning) ... error ({answerGetVoltageLevel.KSRErrorCode})";
                            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                        }
                    }

                    if ( !error )
                    {
                        // Third threshold, FULL, into VoltageLevelValueFull; this is the last read
                        // of the chain.
                        var answerGetVoltageLevel = await RTLSFunctions.GetVoltageLevelTask( tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL, relay );

                        if ( answerGetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError )
                        {
                            if ( !answerGetVoltageLevel.Timeout )
                            {
                                if ( answerGetVoltageLevel.Result.KSRResultFlag == tKSRResultFlag.NoError )
                                {
                                    transponderInfo.VoltageLevelValueFull = answerGetVoltageLevel.Result.VoltageLevelValue;
                                    this.SaveConfigurationToFileStatus = "GetVoltageLevel(Full) ... successful";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                                }
                                else
                                {
                                    error = answerGetVoltageLevel.Result.KSRResultFlag != tKSRResultFlag.ReceiverOff;
                                    this.SaveConfigurationToFileStatus = $"GetVoltageLevel(Full) ... error ({answerGetVoltageLevel.Result.KSRResultFlag})";
                                    await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                                }
                            }
                            else
                            {
                                error = true;
                                this.SaveConfigurationToFileStatus = "GetVoltageLevel(Full) ... timeout";
                                await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                            }
                        }
                        else
                        {
                            error = true;
                            this.SaveConfigurationToFileStatus = $"GetVoltageLevel(Full) ... error ({answerGetVoltageLevel.KSRErrorCode})";
                            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Error ) );
                        }
                    }

                    // Sends the open request again, with DisableMAC as the target and through the
                    // same relay. The reply is not checked. This step runs even after errors and
                    // before the file is written, so it happens whether or not the reads
                    // succeeded.
                    await RTLSFunctions.OpenTransponderDataChannelTask( tDW1000Number.DW1000A, DisableMAC, relay );

                    // The done message is published only when no step set error; a ReceiverOff
                    // skip counts as success here.
                    if ( !error )
                    {
                        this.SaveConfigurationToFileStatus = $"SaveConfigurationToFile ... for {openTransponderDataChannel.Transponder.stDestinationAddress.ToString( " " )} via {openTransponderDataChannel.Transponder.stRelayAddress.ToString( " " )} ... done";
                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                    }

                    // The file is written whether or not error was set, so a partial read still
                    // produces a file. Any exception from naming, creating or writing it is caught
                    // below.
                    try
                    {
                        // Every "$$$" in the template is replaced by the text of MAC64. For
                        // example, "tp_$$$.xml" gives one file per transponder. A template without
                        // "$$$" gives the same name every time, and each transponder replaces the
                        // previous file, because XmlWriter.Create on a path creates or overwrites
                        // it.
                        var fileName = fileNameTemplate.Replace( "$$$", transponderInfo.MAC64.ToString() ) ?? "";

                        // The using block disposes the writer, which closes the file even when a
                        // write throws. The Async write calls require App.XmlWriterSettings to
                        // allow asynchronous use; otherwise XmlWriter throws
                        // InvalidOperationException, which lands in the catch block.
                        using ( var xmlWriter = XmlWriter.Create( fileName, App.XmlWriterSettings ) )
                        {
                            // Opens the root RTLSConfiguration element. Every element below is
                            // nested inside it, and the last WriteEndElementAsync before the flush
                            // closes it.
                            await xmlWriter.WriteStartElementAsync( null, GlobalStrings.RTLSConfiguration, null );

                            // The identity values come first, each as a plain text element, in the
                            // same order for every transponder.
                            await xmlWriter.WriteElementStringAsync( null, GlobalStrings.DW1000MAC64, null, $"{transponderInfo.MAC64}" );
                            await xmlWriter.WriteElementStringAsync( null, GlobalStrings.FirmwareVersion, null, $"{transponderInfo.FirmwareVersionHigh:D1}.{transponderInfo.FirmwareVersionLow:D2}.{transponderInfo.FirmwareVersionSub:D2}.{transponderInfo.FirmwareVersionBuild}" );
                            await xmlWriter.WriteElementStringAsync( null, GlobalStrings.RangingRole, null, $"{transponderInfo.RangingRole}" );
                            await xmlWriter.WriteElementStringAsync( null, GlobalStrings.SerialNumber, null, transponderInfo.SerialNumber );
                            await xmlWriter.WriteElementStringAsync( null, GlobalStrings.TypeNumber, null, transponderInfo.TypeNumber );

                            // The DW1000Configurations wrapper is written only when at least one
                            // mode was stored. A transponder without any stored mode has no such
                            // element at all.
                            if ( transponderInfo.DW1000Configurations.Any() )
                            {
                                await xmlWriter.WriteStartElementAsync( null, GlobalStrings.DW1000Configurations, null );

                                for ( int index = 0; index < transponderInfo.DW1000Configurations.Count; index++ )
                                {
                                    var dw1000Configuration = transponderInfo.DW1000Configurations[index];

                                    await xmlWriter.WriteStartElementAsync( null, GlobalStrings.DW1000Configuration, null );
                                    // Index is the entry's position in the list, not the channel
                                    // mode number kept in Item1. The two differ once a mode has
                                    // been skipped after a ReceiverOff reply.
                                    await xmlWriter.WriteAttributeStringAsync( null, GlobalStrings.Index, null, index.ToString() );

                                    // A CalibrationTxPower child is written only for a power that
                                    // was read. Its UWBTransceiver attribute holds the numeric
                                    // value of DW1000A or DW1000B to tell the two apart, and the
                                    // power is the element text.
                                    if ( dw1000Configuration.Item2.HasValue )
                                    {
                                        await xmlWriter.WriteStartElementAsync( null, GlobalStrings.CalibrationTxPower, null );
                                        await xmlWriter.WriteAttributeStringAsync( null, GlobalStrings.UWBTransceiver, null, ( (byte)tDW1000Number.DW1000A ).ToString() );
                                        await xmlWriter.WriteStringAsync( dw1000Configuration.Item2.Value.ToString() );
                                        await xmlWriter.WriteEndElementAsync();
                                    }

                                    if ( dw1000Configuration.Item3.HasValue )
                                    {
                                        await xmlWriter.WriteStartElementAsync( null, GlobalStrings.CalibrationTxPower, null );
                                        await xmlWriter.WriteAttributeStringAsync( null, GlobalStrings.UWBTransceiver, null, ( (byte)tDW1000Number.DW1000B ).ToString() );
                                        await xmlWriter.WriteStringAsync( dw1000Configuration.Item3.Value.ToString() );
                                        await xmlWriter.WriteEndElementAsync();
                                    }

                                    // The ten radio settings follow in a fixed order, each written
                                    // as the ToString() text of the stored value.
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.ChannelNumber, null, dw1000Configuration.Item4.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.PulseRepetitionFrequency, null, dw1000Configuration.Item5.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.TxPreambleLength, null, dw1000Configuration.Item6.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.PreambleAcquisitionChunkSize, null, dw1000Configuration.Item7.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.TxPreambleCode, null, dw1000Configuration.Item8.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.RxPreambleCode, null, dw1000Configuration.Item9.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.SFD, null, dw1000Configuration.Item10.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.DataRate, null, dw1000Configuration.Item11.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.PHRMode, null, dw1000Configuration.Item12.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.SFDTimeout, null, dw1000Configuration.Item13.ToString() );

                                    await xmlWriter.WriteEndElementAsync();
                                }

                                await xmlWriter.WriteEndElementAsync();
                            }

                            // RangeConfiguration is written only when its read succeeded, from the
                            // thirteen tuple items in the order they were stored.
                            if ( transponderInfo.RangeConfiguration.HasValue )
                            {
                                var rangeConfiguration = transponderInfo.RangeConfiguration.Value;

                                await xmlWriter.WriteStartElementAsync( null, GlobalStrings.RangeConfiguration, null );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.ChannelMode, null, rangeConfiguration.Item1.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.DiscoveryTimeout, null, rangeConfiguration.Item2.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.RangeInitToPollDelay, null, rangeConfiguration.Item3.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.FinalToPollDelay, null, rangeConfiguration.Item4.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.RangeRepetitions, null, rangeConfiguration.Item5.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.BlinkRepetitions, null, rangeConfiguration.Item6.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.PollTxToRxDelay, null, rangeConfiguration.Item7.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.BlinkTxToRxDelay, null, rangeConfiguration.Item8.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.ResponseRxToTxDelay, null, rangeConfiguration.Item9.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.AntennaDelay, null, rangeConfiguration.Item10.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.ActivityCode, null, rangeConfiguration.Item11.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.ActivityParameter, null, rangeConfiguration.Item12.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.AnchorCount, null, rangeConfiguration.Item13.ToString() );
                                await xmlWriter.WriteEndElementAsync();
                            }

                            // Colors and Patterns each get a wrapper only when their list has
                            // entries, with one child per entry numbered by position.
                            if ( transponderInfo.Colors.Any() )
                            {
                                await xmlWriter.WriteStartElementAsync( null, GlobalStrings.Colors, null );

                                for ( int index = 0; index < transponderInfo.Colors.Count; index++ )
                                {
                                    var color = transponderInfo.Colors[index];

                                    await xmlWriter.WriteStartElementAsync( null, GlobalStrings.Color, null );
                                    await xmlWriter.WriteAttributeStringAsync( null, GlobalStrings.Index, null, index.ToString() );
                                    // R, G and B come from Items 2 to 4; the ledIndex stored in
                                    // Item1 is not written.
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.R, null, color.Item2.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.G, null, color.Item3.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.B, null, color.Item4.ToString() );
                                    await xmlWriter.WriteEndElementAsync();
                                }

                                await xmlWriter.WriteEndElementAsync();
                            }

                            if ( transponderInfo.Patterns.Any() )
                            {
                                await xmlWriter.WriteStartElementAsync( null, GlobalStrings.Patterns, null );

                                for ( int index = 0; index < transponderInfo.Patterns.Count; index++ )
                                {
                                    var pattern = transponderInfo.Patterns[index];

                                    await xmlWriter.WriteStartElementAsync( null, GlobalStrings.Pattern, null );
                                    // As with colors, Index is the list position, so skipped LEDs
                                    // shift the numbering of later patterns.
                                    await xmlWriter.WriteAttributeStringAsync( null, GlobalStrings.Index, null, index.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.RiseDuration, null, pattern.Item2.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.OnHoldDuration, null, pattern.Item3.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.FallDuration, null, pattern.Item4.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.OffDuration, null, pattern.Item5.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.Luminosity, null, pattern.Item6.ToString() );
                                    await xmlWriter.WriteElementStringAsync( null, GlobalStrings.Iterations, null, pattern.Item7.ToString() );
                                    await xmlWriter.WriteEndElementAsync();
                                }

                                await xmlWriter.WriteEndElementAsync();
                            }

                            // TransponderConfiguration also appears only when its tuple was set by
                            // a successful read.
                            if ( transponderInfo.TransponderConfiguration.HasValue )
                            {
                                var transponderConfiguration = transponderInfo.TransponderConfiguration.Value;

                                await xmlWriter.WriteStartElementAsync( null, GlobalStrings.TransponderConfiguration, null );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.ZoneNumber, null, transponderConfiguration.Item1.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.RangingTrigger, null, transponderConfiguration.Item2.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.Sensitivity, null, transponderConfiguration.Item3.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.AccelerationMinimumMovementEvents, null, transponderConfiguration.Item4.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.AccelerationMinimumNoMovementDuration, null, transponderConfiguration.Item5.ToString() );
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.TimerValue, null, transponderConfiguration.Item6.ToString() );
                                // The bool is written as 1 or 0 rather than as the True or False
                                // text that ToString would give.
                                await xmlWriter.WriteElementStringAsync( null, GlobalStrings.HeartbeatEnabled, null, transponderConfiguration.Item7 ? "1" : "0" );
                                await xmlWriter.WriteEndElementAsync();
                            }

                            // These four elements are written unconditionally. A failed or skipped
                            // read still yields an element holding the field's current value.
                            await xmlWriter.WriteElementStringAsync( null, GlobalStrings.HardwareID, null, transponderInfo.HardwareID.ToString() );
                            await xmlWriter.WriteElementStringAsync( null, GlobalStrings.Voltage, null, transponderInfo.Voltage.ToString() );
                            await xmlWriter.WriteElementStringAsync( null, GlobalStrings.LocalisationCounter, null, transponderInfo.LocalisationCounter.ToString() );
                            await xmlWriter.WriteElementStringAsync( null, GlobalStrings.RangingCounter, null, transponderInfo.RangingCounter.ToString() );

                            // The VoltageLevelValues wrapper is always written, even when all
                            // three levels are missing and it ends up empty.
                            await xmlWriter.WriteStartElementAsync( null, GlobalStrings.VoltageLevelValues, null );

                            if ( transponderInfo.VoltageLevelValueEmpty.HasValue )
                            {
                                await xmlWriter.WriteStartElementAsync( null, GlobalStrings.VoltageLevelValue, null );
                                // Each VoltageLevelValue carries the level's numeric value as its
                                // VoltageLevel attribute, so EMPTY, WARNING and FULL are told
                                // apart by number; the threshold itself is the element text.
                                await xmlWriter.WriteAttributeStringAsync( null, GlobalStrings.VoltageLevel, null, $"{(byte)tVoltageLevel.KSR_VOLTAGE_LEVEL_EMPTY}" );
                                await xmlWriter.WriteStringAsync( transponderInfo.VoltageLevelValueEmpty.ToString() );
                                await xmlWriter.WriteEndElementAsync();
                            }

                            if ( transponderInfo.VoltageLevelValueWarning.HasValue )
                            {
                                await xmlWriter.WriteStartElementAsync( null, GlobalStrings.VoltageLevelValue, null );
                                await xmlWriter.WriteAttributeStringAsync( null, GlobalStrings.VoltageLevel, null, $"{(byte)tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING}" );
                                await xmlWriter.WriteStringAsync( transponderInfo.VoltageLevelValueWarning.ToString() );
                                await xmlWriter.WriteEndElementAsync();
                            }

                            if ( transponderInfo.VoltageLevelValueFull.HasValue )
                            {
                                await xmlWriter.WriteStartElementAsync( null, GlobalStrings.VoltageLevelValue, null );
                                await xmlWriter.WriteAttributeStringAsync( null, GlobalStrings.VoltageLevel, null, $"{(byte)tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL}" );
                                await xmlWriter.WriteStringAsync( transponderInfo.VoltageLevelValueFull.ToString() );
                                await xmlWriter.WriteEndElementAsync();
                            }

                            // This end closes VoltageLevelValues; the next one closes the root
                            // RTLSConfiguration element.
                            await xmlWriter.WriteEndElementAsync();

                            await xmlWriter.WriteEndElementAsync();

                            // The flush pushes buffered output to the file before the using block
                            // disposes the writer.
                            await xmlWriter.FlushAsync();
                        }
                    }
                    catch ( Exception exception )
                    {
                        // A write failure halts in the debugger only when one is attached;
                        // otherwise the handler just reports it.
                        if ( Debugger.IsAttached )
                        {
                            Debugger.Break();
                        }

                        // Any exception while writing the file marks the run canceled through
                        // SaveConfigurationToFileIsCanceled, and the exception message is
                        // published as an Error status.
                        this.SaveConfigurationToFileIsCanceled = true;
                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( $"SaveConfigurationToFile ... error ({exception.Message})", Classes.StatusClass.EnumType.Error ) );
                    }

                    // A canceled run reports Canceled with a Warning status. Otherwise, an open
                    // request aimed at one transponder, rather than BroadcastMAC, ends the run
                    // after this one file. With BroadcastMAC, the loop goes back to polling for
                    // further answers.
                    if ( this._saveConfigurationToFileIsCanceled )
                    {
                        this.SaveConfigurationToFileStatus = "Canceled";
                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Warning ) );
                    }
                    else if ( !this._transponderMAC.rgubMAC64.SequenceEqual( BroadcastMAC.rgubMAC64 ) )
                    {
                        // a single transponder is done after its configuration has been saved
                        this.SaveConfigurationToFileIsCanceled = true;
                        this.SaveConfigurationToFileStatus = "Done";
                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
                    }
                }

                // set ranging role back to previous value
                if ( rangingRoleDW1000.HasValue )
                {
                    // The ranging role saved at the start is written back without a relay after
                    // every handled answer, including answers whose flag was not NoError. In a
                    // broadcast run this happens once per transponder. Nothing happens when the
                    // initial read failed and rangingRoleDW1000 is null.
                    var answerSetRangingRole = await RTLSFunctions.SetRangingRoleDW1000ATask( rangingRoleDW1000.Value, null );
                    // An error code, a timeout or a result flag other than NoError each count as
                    // failure. The status then shows the role that was to be set, and the loop
                    // carries on regardless.
                    if ( answerSetRangingRole.KSRErrorCode != tKSRErrorCode.KSREC_NoError || answerSetRangingRole.Timeout || answerSetRangingRole.Result.KSRResultFlag != tKSRResultFlag.NoError )
                    {
                        await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( $"SetRangingRole({rangingRoleDW1000}) ... failed", Classes.StatusClass.EnumType.Error ) );
                    }
                }
            }

            // After the loop ends, the open request is sent once more with DisableMAC, this time
            // without a relay, and its reply is not checked. The early-return paths for a failed
            // initial open never reach this point.
            await RTLSFunctions.OpenTransponderDataChannelTask( tDW1000Number.DW1000A, DisableMAC, null );
            // Stopped is the last status of every run that got past opening the channel, whether
            // it ended through Done, Canceled or an exception.
            this.SaveConfigurationToFileStatus = "Stopped";
            await Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThreadAsync( this._eventAggregator, new Classes.StatusClass( this._saveConfigurationToFileStatus, Classes.StatusClass.EnumType.Info ) );
        }

        #endregion
        #endregion
    }
}
