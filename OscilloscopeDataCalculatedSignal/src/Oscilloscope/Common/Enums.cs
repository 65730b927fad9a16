namespace Oscilloscope.Common
{
    /// <summary>
    /// Kind of the unit of a channel; Undefined (0) while it is not known.
    /// </summary>
    public enum UnitType
    {
        Undefined = 0,
        Voltage,
        VOLT = Voltage,
        Current,
        AMPERE = Current,
        ActivePower,
        ReactivePower,
        ApparentPower,
        Resistance,
        Frequency,
        FrequencyDerivative,
        PlaneAngle,
        Angle = PlaneAngle,
        Temperature,
        Relative
    }

    /// <summary>
    /// Where a channel is measured: on the busbar section or on the (cable) line.
    /// </summary>
    public enum LocationType
    {
        NotDefined = 0,
        Bus,
        BusbarSection = Bus,
        Line,
        CableLine = Line
    }

    /// <summary>
    /// Phase of a channel. The names used by different parts of the program for one phase are
    /// aliases of one value (A == PhaseA, AB == PhaseAB == LineAB == PHASE_A_B...).
    /// </summary>
    public enum ElectricPhase
    {
        None = 0,
        NONE = None,
        PhaseA = 1,
        A = PhaseA,
        PhaseB = 2,
        B = PhaseB,
        PhaseC = 3,
        C = PhaseC,
        PhaseAB = 4,
        AB = PhaseAB,
        LineAB = PhaseAB,
        PHASE_A_B = PhaseAB,
        PhaseBC = 5,
        BC = PhaseBC,
        LineBC = PhaseBC,
        PHASE_B_C = PhaseBC,
        PhaseCA = 6,
        CA = PhaseCA,
        LineCA = PhaseCA,
        PHASE_C_A = PhaseCA,
        PhaseN = 7,
        N = PhaseN,
        Van = PhaseN
    }

    /// <summary>
    /// Function of a recorded channel in the relay (setpoints, start/operation signals, breaker
    /// commands and contacts of 1VV, 2VV and SV); None for a plain measurement.
    /// </summary>
    public enum SignalFunctionType
    {
        None = 0,
        AdaptiveThreshold,
        Alpha,
        Angle,
        FimaxSensitivity,
        I_Treduce,
        LowerVoltage,
        OperationAngle,
        OperationFABT,
        PDR,
        StartFABT,
        RDI_CB_CLOSED_1VV,
        RDI_CB_CLOSED_2VV,
        RDI_CB_CLOSED_SV,
        RDI_CB_OPEN_1VV,
        RDI_CB_OPEN_2VV,
        RDI_CB_OPEN_SV,
        V_COMM_ON_1VV,
        V_COMM_ON_2VV,
        V_COMM_ON_SV,
        V_COMM_OFF_1VV,
        V_COMM_OFF_2VV,
        V_COMM_OFF_SV
    }
}
