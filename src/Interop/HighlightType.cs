namespace Fennovan.JalsaVel.Interop
{
	/// <summary>
	/// The kind of highlight a range is drawn with: a selection or search hit, or an annotation.
	/// </summary>
	public enum HighlightType
	{
		Selection,
		Annotation
	}
}
