/*
 * Decimal places for rounding end prices, 0 to 4, where each NDecimal name aliases the matching
 * number member.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum RoundEndPricesTo
    {
        No = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        OneDecimal = One,
        TwoDecimal = Two,
        ThreeDecimal = Three,
        FourDecimal = Four,
    }
}
