/*
 * Extends the configuration color provider with lookups that turn tooth part types, type strings,
 * plain colors or color definitions into render materials, shine, opacity and colors. Most lookups
 * come as overloads keyed either by ToothPartType or by a type string, so callers holding either
 * key can use the same provider.
 */
namespace EvreNor
{
    public interface IColorProviderCAD : DentalConfig.IColorProvider
    {
        /// return null if not found
        DentalBaseDotNet.RenderMaterial GetRenderMaterialForColor(System.Drawing.Color color); 
        DentalBaseDotNet.RenderMaterial GetRenderMaterial(ToothPartType type);
        /// <summary>
        /// Success is reported through the bool result, and the material is passed by ref, so the
        /// caller supplies a starting value.
        /// </summary>
        bool TryGetRenderMaterial(string typeString, ref DentalBaseDotNet.RenderMaterial rm);
        /// <summary>
        /// Same as the overload above, but the opacity is also passed by ref alongside the
        /// material.
        /// </summary>
        bool TryGetRenderMaterial(string typeString, ref DentalBaseDotNet.RenderMaterial rm, ref double opacity);
        DentalBaseDotNet.RenderMaterial GetRenderMaterial(string typeString);
        /// <summary>
        /// Returns the material and hands the opacity back separately through an out parameter.
        /// </summary>
        DentalBaseDotNet.RenderMaterial GetRenderMaterialAndOpacity(string typeString, out double out_opacityOrNaNIfUndefined);
        DentalBaseDotNet.RenderMaterial GetRenderMaterial(DentalConfig.ColorDefinition colorDef);
        DentalBaseDotNet.RenderMaterial GetSelectedRenderMaterial(string type);
        DentalBaseDotNet.RenderMaterial GetSelectedRenderMaterial(ToothPartType type);
        /// <summary>
        /// The result is a nullable Color, so callers must handle the case where no value is
        /// present.
        /// </summary>
        System.Nullable<System.Drawing.Color> GetSelectedRenderColor(string typeString);
        /// Returns the color after the current existing commit
        DentalBaseDotNet.RenderMaterial GetFreeformRenderMaterial(ToothPartType type);
        /// <summary>
        /// This overload also accepts a current material, which may be null because it is Nullable.
        /// </summary>
        DentalBaseDotNet.RenderMaterial GetFreeformRenderMaterial(ToothPartType type, System.Nullable<DentalBaseDotNet.RenderMaterial> currentMaterialOrNull);
        float GetShine(ToothPartType type);
        float GetShine(string typeString);
        float GetOpacity(ToothPartType type);
        float GetOpacity(string typeString);
        /// <summary>
        /// This overload takes a caller-supplied default opacity together with the type string.
        /// </summary>
        float GetOpacity(string typeString, float defaultOpacity);
        System.Drawing.Color GetColorWithOpacity(string typeString, System.Drawing.Color defaultColor);
    }
}
