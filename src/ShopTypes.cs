/*
 * Lists shop offer kinds, numbered implicitly from zero in declaration order.
 */
using UnityEngine;

public enum ShopTypes
{
		Coins1,
		Coins2,
		Coins3,
		Coins4,
		Unlimited,
		ActionFirst,
		ActionSecond,
		ActionVip,
		ActionPurse,
		Action39,
		/// <summary>
		/// Coins5 is ten, after Action39.
		/// </summary>
		Coins5,
		Coins6,
		Coins7,
		Coins8,
		Action3,
		Action4,
		ActionVip2,
		ChristmasSale,
		ChristmasSaleBonus,
		ValentineSale,
		ValentineSaleBouns,
		SpringcomeSale,
		SpringcomeSaleBonus
}
