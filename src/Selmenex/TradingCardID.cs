namespace Selmenex
{
    /// <summary>
    /// ToString() is a card's save id; none means no card and comes last: TradingCardsUI reads page i as value i.
    /// </summary>
    public enum TradingCardID
    {
        SELMENEX, HAL, Doug, Doc, MADAM, SARGE, AARONandWENDI, DUKE, ARPA, BaRT, PHILandSOPhI, CRAIG,
        BLEEM, BOB, HARV, FLIP, CHUCK, BIGGS, CHARLOTTE, GAMMA, HERB, HermanBrent, JamesKent, KENT, none
    }
}
