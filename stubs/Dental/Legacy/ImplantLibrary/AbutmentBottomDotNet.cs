// Stand-in for the maker's Dental assembly, type Dental.Legacy.ImplantLibrary.AbutmentBottomDotNet: the screw-channel cut and the minimum-thickness mesh
// of a TiBase support, computed with the whole-triangle mesh operations of MeshFactoryDotNet (positions, directions and centre in the mesh's local frame).
using DentalBaseDotNet;

namespace Dental.Legacy.ImplantLibrary;

public partial class AbutmentBottomDotNet
{
    // The channel is the cylinder of 'radius' around the line through the centre, on the side the direction comes from (the direction points
    // from the channel's opening to its base). Triangles whose centre lies in it are removed; each opening is extruded along the direction
    // to the plane through the centre and closed by a fan, whose triangles (the channel base) get the triangle label. NotPerformed when
    // the channel does not reach the support's surface.
    public static RetVal CutScrewChannelOutOfTiBaseSupportFlatBoundary(ViewerObject closedSupport, Vec3 screwChannelDirection, Vec3 screwChannelCenter, float radius, int screwChannelBaseTriangleLabel)
    {
        if (closedSupport == null || radius <= 0)
            return RetVal.INVALID_PARAMS;
        var d = screwChannelDirection.GetNormalized();
        var m = MeshFactoryDotNet.GetMesh(closedSupport);
        bool InChannel(Vec3 p) { var r = p - screwChannelCenter; double h = r.Dot(d); return h < 0 && (r - d * h).Length < radius; }
        m.RemoveTriangles(Enumerable.Range(0, m.TriangleCount).Where(t => InChannel(m.TriangleCenter(t))).ToList());
        MeshFactoryDotNet.SetMesh(closedSupport, m);
        var openings = new List<MeshWay>();
        if (MeshFactoryDotNet.find_all_boundaries(closedSupport, openings) == 0)
            return RetVal.NotPerformed;
        foreach (var opening in openings)
        {
            double depth = -opening.VertexIndices.Max(i => (m.Vertices[i] - screwChannelCenter).Dot(d));
            if (depth <= 0 || MeshFactoryDotNet.extrudeBoundary(closedSupport, opening, closedSupport.MatrixToWorld.MultDirMatrix(d), depth, 1, true) != RetVal.OK)
                return RetVal.NotPerformed;
        }
        const FeatureLabel baseMark = FeatureLabel.CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED;
        MeshFactoryDotNet.closeHolesByFans(closedSupport, int.MaxValue, float.MaxValue, baseMark);
        closedSupport.SetTriangleFeaturesByVertexFeatureLabels(screwChannelBaseTriangleLabel, -1, baseMark, 1, FeatureLabel.NONE, 0);
        closedSupport.SetFeatureLabels(FeatureLabel.NONE, baseMark);
        return RetVal.OK;
    }

    // The support's surface moved outwards along its vertex normals by the minimum thickness, with everything on the gingival side of the
    // support's lowest point along the occlusal axis cut away: an open mesh with outward normals whose one boundary lies in that plane.
    public static RetVal GenerateMinimumThicknessMeshOnTiBaseSupport(ViewerObject closedSupport, float minimumThickness, Vec3 occlusalAxis, bool normalsPointingInwards)
    {
        if (closedSupport == null || minimumThickness <= 0)
            return RetVal.INVALID_PARAMS;
        var m = MeshFactoryDotNet.GetMesh(closedSupport);
        if (normalsPointingInwards)
            m.InvertOrientation();
        var up = occlusalAxis.GetNormalized();
        var basePoint = m.Vertices.OrderBy(p => p.Dot(up)).First();
        var normals = m.ComputeVertexNormals();
        for (int i = 0; i < m.VertexCount; i++)
            m.Vertices[i] += normals[i] * minimumThickness;
        MeshFactoryDotNet.CutMesh(m, new CPlane(up, basePoint), false, FeatureLabel.NONE);
        MeshFactoryDotNet.SetMesh(closedSupport, m);
        return RetVal.OK;
    }
}
