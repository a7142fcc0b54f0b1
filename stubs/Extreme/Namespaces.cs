// Stand-in for two namespaces of the numerics library that the code imports without using a type from them.
namespace Extreme.Mathematics.LinearAlgebra.BlockAlgorithms
{
    /// <summary>Anchors the namespace that GenericLinearAlgebraOperations.ComplexTriangularMultiply.cs imports.</summary>
    internal static class NamespaceAnchor { }
}

namespace Extreme.Numerics
{
    /// <summary>Anchors the namespace that VoxelWorkerT1IR.cs and SettingString.cs import.</summary>
    internal static class NamespaceAnchor { }
}
