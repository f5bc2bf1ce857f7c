// Stand-in for the host application's unit conversions (Autodesk.Revit.DB.UnitUtils): real conversions between
// display units and the host's internal units (feet, radians; forces in kilogram-feet per square second).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public static class UnitUtils
    {
        private const double FeetPerMeter = 1.0 / 0.3048;
        private const double StandardGravity = 9.80665;

        /// <summary>Internal units per display unit.</summary>
        private static readonly Dictionary<DisplayUnitType, double> Factors = new Dictionary<DisplayUnitType, double>
        {
            { DisplayUnitType.DUT_METERS, FeetPerMeter },
            { DisplayUnitType.DUT_CENTIMETERS, FeetPerMeter / 100.0 },
            { DisplayUnitType.DUT_MILLIMETERS, FeetPerMeter / 1000.0 },
            { DisplayUnitType.DUT_DECIMAL_FEET, 1.0 },
            { DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES, 1.0 },
            { DisplayUnitType.DUT_FRACTIONAL_INCHES, 1.0 / 12.0 },
            { DisplayUnitType.DUT_DECIMAL_INCHES, 1.0 / 12.0 },
            { DisplayUnitType.DUT_METERS_CENTIMETERS, FeetPerMeter },
            { DisplayUnitType.DUT_DECIMAL_DEGREES, Math.PI / 180.0 },
            { DisplayUnitType.DUT_RADIANS, 1.0 },
            { DisplayUnitType.DUT_SQUARE_MILLIMETERS, Math.Pow(FeetPerMeter / 1000.0, 2) },
            { DisplayUnitType.DUT_CUBIC_MILLIMETERS, Math.Pow(FeetPerMeter / 1000.0, 3) },
            { DisplayUnitType.DUT_MILLIMETERS_TO_THE_FOURTH_POWER, Math.Pow(FeetPerMeter / 1000.0, 4) },
            { DisplayUnitType.DUT_SQUARE_METERS_PER_METER, FeetPerMeter },
            // kgf/m = 9.80665 N/m = 9.80665 kg/s², the same in any length unit.
            { DisplayUnitType.DUT_KILOGRAMS_FORCE_PER_METER, StandardGravity }
        };

        public static double ConvertToInternalUnits(double value, DisplayUnitType displayUnit) => value * Factor(displayUnit);

        public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit) => value / Factor(displayUnit);

        private static double Factor(DisplayUnitType displayUnit)
        {
            double factor;
            // Only the display units in this table convert. Any other unit throws
            // ArgumentException here, while the host also converts its other display units, such
            // as forces and stresses.
            if (!Factors.TryGetValue(displayUnit, out factor))
                throw new Exceptions.ArgumentException("The display unit cannot be converted: " + displayUnit);
            return factor;
        }
    }
}
