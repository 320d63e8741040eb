/*
 * Defines six unit values under one enumeration.
 */
namespace CalvoMex.Units
{
    public enum EzUnits
    {
        /// <summary>
        /// Default numbering runs from FirstUnit as 0 to SixthUnit as 5.
        /// </summary>
        FirstUnit, SecondUnit, ThirdUnit, FourthUnit, FifthUnit, SixthUnit
    }

}
