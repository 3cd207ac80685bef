using DentalConfig;

namespace EvreNor.LibraryServices
{
	/// <summary>
	/// Builds a mesh preview of a library part inside a tooth.
	/// </summary>
	public interface ILibraryPreviewService
	{
		/// <summary>
		/// Generates a mesh preview of the tooth part.
		/// </summary>
		/// <param name="scene">The scene. Might be null.</param>
		/// <param name="tooth">The tooth where to insert the part.</param>
		/// <param name="clearTooth">If true, the tooth is cleared before the preview is generated.</param>
		OpResult GeneratePreview(Scene scene, Tooth tooth, bool clearTooth);
	}
}
