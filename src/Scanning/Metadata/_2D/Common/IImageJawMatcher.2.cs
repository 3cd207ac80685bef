/*
 * Reports which jaw type is visible in a given scan image.
 */
using DentalBaseDotNet;

namespace EvreNor.Scanning.Metadata._2D.Common
{
    public interface IImageJawMatcher
    {
        JawType GetVisibleJawInImage(ImageInfo image);
    }
}
