/*
 * Returns the ChosenImageGroup for a given ImageInfo.
 */
namespace EvreNor.Scanning.Metadata._2D.Common
{
    public interface IHasConstantTransformFor3DImages

	{
       ChosenImageGroup GetChosenImageFromImg(ImageInfo img);
	}
}
