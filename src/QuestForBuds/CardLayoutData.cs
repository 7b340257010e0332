/*
 * Holds per-rarity card art as an asset: a front sprite, a back sprite and a "not found" color for
 * each of common, rare, epic and legendary, exposed through read-only properties. With no menu
 * name given, the asset is created from Unity's default menu path for the type.
 */
using UnityEngine;

namespace QuestForBuds{

	[CreateAssetMenu]
    public class CardLayoutData : ScriptableObject 
	{
		#region Data
		
		[SerializeField] Sprite 	_commonCardFront;
		[SerializeField] Sprite 	_commonCardBack;
		[SerializeField] Sprite 	_rareCardFront;
		[SerializeField] Sprite 	_rareCardBack;
		[SerializeField] Sprite 	_epicCardFront;
		[SerializeField] Sprite 	_epicCardBack;
		[SerializeField] Sprite 	_legendaryCardFront;
		[SerializeField] Sprite 	_legendaryCardBack;
		
		/// <summary>
		/// Each not-found color is black until it is set in the Inspector.
		/// </summary>
		[SerializeField] Color 	_commonCardNotFound = Color.black;
		[SerializeField] Color 	_rareCardNotFound = Color.black;
		[SerializeField] Color 	_epicCardNotFound = Color.black;
		[SerializeField] Color 	_legendaryCardNotFound = Color.black;

		#endregion

		#region Accessors
		
		public Sprite	commonCardFront 		{	get { return _commonCardFront;}}
		public Sprite	commonCardBack 			{	get { return _commonCardBack; }}
		public Sprite	rareCardFront 			{	get { return _rareCardFront; }}
		public Sprite	rareCardBack 			{	get { return _rareCardBack; }}	
		public Sprite	epicCardFront 			{	get { return _epicCardFront; }}
		public Sprite	epicCardBack 			{	get { return _epicCardBack; }}	
		public Sprite	legendaryCardFront 		{	get { return _legendaryCardFront; }}
		public Sprite	legendaryCardBack 		{	get { return _legendaryCardBack; }}	
		
		public Color	commonCardNotFound 		{	get { return _commonCardNotFound; }}
		public Color	rareCardNotFound 		{	get { return _rareCardNotFound; }}	
		public Color	epicCardNotFound 		{	get { return _epicCardNotFound; }}
		public Color	legendaryCardNotFound 	{	get { return _legendaryCardNotFound; }}
		
		#endregion
	}
}
