/// <summary>
/// Sound effect names; values run from 0 in declared order.
/// </summary>
public enum SoundType
{
	Line1,
	Line2,
	Line3,
	Line4,
	BedsDestroy,
	Metal,
	Sand,
	Crate,
	Stone,
	ExplosionBomb,
	CropHarvest,
	ButterflyCollected,
	LightingCollected,
	Explosion,
	Bug
}
