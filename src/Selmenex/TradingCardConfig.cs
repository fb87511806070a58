/*
 * Display data for one card: its image, long name, description and hint. The short name is looked
 * up from a shared ID-to-name table, and TradingCard also uses that table to fill the {CARD_ID}
 * placeholder in its dialog text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Selmenex
{
    [Serializable]
    public class TradingCardConfig
    {
        /// <summary>
        /// The none ID maps to a generic word, so text built for an unset card still reads. Looking
        /// up an ID that has no entry throws KeyNotFoundException, both here and in
        /// TradingCard.OnCollected.
        /// </summary>
        public static Dictionary<TradingCardID, string> NPCNames = new Dictionary<TradingCardID, string>
        {
            { TradingCardID.none, "someone" },
            { TradingCardID.SELMENEX, "C.A.R.L." },
            { TradingCardID.HAL, "H.A.L." },
            { TradingCardID.Doug, "D.O.U.G." },
            { TradingCardID.Doc, "Doc" },
            { TradingCardID.MADAM, "M.A.D.A.M." },
            { TradingCardID.SARGE, "S.A.R.G.E." },
            { TradingCardID.AARONandWENDI, "A.A.R.O.N. and W.E.N.D.I." },
            { TradingCardID.DUKE, "D.U.K.E." },
            { TradingCardID.ARPA, "A.R.P.A." },
            { TradingCardID.BaRT, "B.a.R.T." },
            { TradingCardID.PHILandSOPhI, "P.H.I.L. and S.O.Ph.I." },
            { TradingCardID.CRAIG, "C.R.A.I.G." },
            { TradingCardID.BLEEM, "B.L.E.E.M." },
            { TradingCardID.BOB, "B.O.B." },
            { TradingCardID.HARV, "H.A.R.V." },
            { TradingCardID.FLIP, "F.L.I.P." },
            { TradingCardID.CHUCK, "C.H.U.C.K." },
            { TradingCardID.BIGGS, "B.I.G.G.S." },
            { TradingCardID.CHARLOTTE, "C.H.A.R.L.O.T.T.E." },
            { TradingCardID.GAMMA, "G.A.M.M.A." },
            { TradingCardID.HERB, "H.E.R.B." },
            { TradingCardID.HermanBrent, "Herman Brent" },
            { TradingCardID.JamesKent, "Dr. James Kent" },
            { TradingCardID.KENT, "K.E.N.T." }
        };

        /// <summary>
        /// This property is computed from cardID on every read. Unity does not serialize it, and it
        /// follows any change to cardID.
        /// </summary>
        public string name => NPCNames[cardID];

        public TradingCardID cardID;


        public Sprite cardImage;


        public string nameVerbose = "Nominal Acronym-Making Etymology";


        [TextArea(12, 10)] public string description = "Description goes here";


        [TextArea(3, 2)] public string hintText = "Found nowhere";
    }
}
