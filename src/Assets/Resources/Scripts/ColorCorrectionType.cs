/// <summary>
/// The colour correction a skin sets; NewSkin starts every skin at None.
/// </summary>
public enum ColorCorrectionType
{
	None,
	Custom,
	BW,
	Sepia
}
