/*
 * Kinds of antagonist data: negative values mark the articulator-undefined and error states, zero
 * is undefined, and 1 to 15 name bite, registration and scan sources and specific articulator
 * types.
 */
namespace EvreNor;

public enum AntagonistType
{
    ArticulatorUndefined = -2,
    Error = -1,
    Undefined = 0,
    MushBite = 1,
    RegisteredJaws = 2,
    ArticulatorPforzheim = 3,
    ArticulatorPforzheimLegacy = 4,
    ArticulatorKoblach = 5,
    ArticulatorMunich = 6,
    ArticulatorBiberach = 7,
    SoftwareRegistration = 8,
    SoftwareRegistrationAD = 9,
    DigitalImpressionScan = 10,
    ArticulatorBrazil = 11,
    ArticulatorLouisville = 12,
    ArticulatorColton = 13,
    ArticulatorColton2 = 14,
    ArticulatorGauting = 15,
}
