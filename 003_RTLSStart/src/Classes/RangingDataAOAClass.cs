using static AOALib.AOALibDotNet;

namespace RTLSStart.Classes
{
    /// <summary>
    /// Class holds data of a measurement AOA (Angle Of Arrival).
    /// Is used in hierarchical data structure Level1 -> Level2 -> Level3 to present values in tree view.
    /// </summary>
    public class RangingDataAOAClass : RangingDataClass
    {
        /// <summary>
        /// Turns the raw receiver pair readings into a phase difference and an angle via the AOA
        /// library.
        /// </summary>
        public RangingDataAOAClass(short dw1000ADirectPathQiRelation, sbyte dw1000ASHRPhase,
            short dw1000BDirectPathQIRatio, sbyte dw1000BSHRPhase, ushort dw1000Adw1000BDistance, short receivePower, uint rangingID,
            uint dateTime, byte antennaType) :
            base(rangingID, dateTime)
        {
            DW1000ADirectPathQIRatio = dw1000ADirectPathQiRelation;
            DW1000ASHRPhase = dw1000ASHRPhase;
            DW1000BDirectPathQIRatio = dw1000BDirectPathQIRatio;
            DW1000BSHRPhase = dw1000BSHRPhase;
            DW1000ADW1000BDistance = dw1000Adw1000BDistance;
            // Power comes in tenths; -825 becomes -82.5.
            ReceivePower = receivePower / 10.0;
            var receiverA = new tReceiverInfo(DW1000ADirectPathQIRatio, DW1000ASHRPhase);
            var receiverB = new tReceiverInfo(DW1000BDirectPathQIRatio, DW1000BSHRPhase);
            // The phase difference is computed first because the angle is derived from it and the
            // receiver spacing.
            short phaseDifference = AOA_PhaseDifferenceOfArrival(ref receiverA, ref receiverB, antennaType);
            PhaseDifferenceOfArrival = phaseDifference;
            AngleOfArrival = AOA_AngleOfArrival(phaseDifference, DW1000ADW1000BDistance);
        }

        public short DW1000ADirectPathQIRatio { get; }

        public sbyte DW1000ASHRPhase { get; }

        public short DW1000BDirectPathQIRatio { get; }

        public sbyte DW1000BSHRPhase { get; }

        public ushort DW1000ADW1000BDistance { get; }

        /// <summary>
        /// Gets the receive power.
        /// </summary>
        /// <value>The receive power.</value>
        public double ReceivePower { get; }

        public short PhaseDifferenceOfArrival { get; }

        public short AngleOfArrival { get; }
    }
}
