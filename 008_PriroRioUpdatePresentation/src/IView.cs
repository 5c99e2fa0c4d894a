namespace PriroRio.UpdatePresentation
{
	/// <summary>
	/// A view that a presenter drives; each presenter casts it to its own view interface.
	/// </summary>
	public interface IView
	{
	}
}
