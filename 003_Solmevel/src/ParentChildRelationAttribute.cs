namespace Solmevel
{
    /// <summary>
    /// <![CDATA[Provides a user defined relation between 2 instances.]]>
    /// </summary>
    public delegate bool ParentChildRelation<T>(T parent, T child) where T : class;
}
