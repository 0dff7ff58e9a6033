namespace ObvaVex.Components.Contracts
{
    /// <summary>Element that takes part of a hierarchy (a tree of elements).</summary>
    public interface IHierarchyElement
    {
    }
}
