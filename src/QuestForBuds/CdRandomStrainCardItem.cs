/*
 * Random card reward limited to Strain cards and further filtered by the serialized strain type,
 * which defaults to All; the drawn card type is ignored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuestForBuds
{
	public class CdRandomStrainCardItem : CdRandomCardItem {

		[SerializeField, ElriNix.CSV.EtCSVIgnore]
		private StrainType _strainType = StrainType.All;
        public  StrainType  strainType { get { return _strainType; } }

        protected override CardData PickUniqueCard (List<CardData> pickedCards, Rarety rarety, CardType? cardType) {
            return CdGameManager.Instance.PickUniqueCard ( pickedCards, rarety, CardType.Strain, _strainType );
		}
	}
}
