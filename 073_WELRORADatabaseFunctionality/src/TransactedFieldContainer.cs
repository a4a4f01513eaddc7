namespace WELRORA.DatabaseFunctionality
{
    /// <summary>
    /// An imported entity with the key it had in the imported file (OldKey, which the file's other
    /// records refer to) and the key it has in this database (NewKey).
    /// </summary>
    public class TransactedFieldContainer<TEntity, TKey>
    {
        public TransactedFieldContainer(TEntity container, TKey oldKey)
        {
            Container = container;
            OldKey = oldKey;
        }

        public TEntity Container { get; }

        public TKey OldKey { get; }

        public TKey NewKey { get; set; }
    }
}
