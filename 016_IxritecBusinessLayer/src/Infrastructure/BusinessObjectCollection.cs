/*
 * Keeps a lazily loaded, database-backed list of business objects. A query selects only primary
 * keys, and each object is built through the abstract Load the first time its index is read. The
 * SELECT is put together from an optional WITH clause, the data source plus join text, a default
 * condition, filter conditions, and group-by and order-by text, with parameters gathered from
 * matching lists. LoadItems or RefreshCollectionAfterSave must run first, because Count, indexing
 * and enumeration throw InvalidOperationException until keys exist. Subclasses edit the parallel
 * key and item lists through protected helpers, and the insert, replace, delete and reload paths
 * raise BusinessCollectionChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Infrastructure
{
    /// <summary>
    /// _primaryKeys and _items are index-aligned lists of equal length; a null slot in _items means
    /// the object for the key at that index has not been loaded yet.
    /// </summary>
    public abstract class BusinessObjectCollection<TPrimaryKey, TItem> : IEnumerable<TItem>, IEnumerable
        where TItem : class
    {
        #region Fields

        /// <summary>
        /// Parameters for the default condition, or for the whole statement when the collection was
        /// built from direct SQL; they come first in every parameter list sent to the database.
        /// </summary>
        private readonly List<DbParameter> _defaultConditionParameters;

        /// <summary>
        /// Parameters added last to every query; the order-by text itself is built separately by
        /// SetItemsOrder.
        /// </summary>
        private readonly List<DbParameter> _sortingParameters;

        private readonly string _primaryKeyFieldName;

        private readonly string _dataSource;

        /// <summary>
        /// Set only by the direct-SQL constructor; such a collection keeps its statement, skips the
        /// filter reset in LoadItems and rejects filter builders.
        /// </summary>
        private readonly bool _isDirectSqlStatement;

        /// <summary>
        /// Text appended after "where 1=1"; AddDefaultCondition concatenates onto it and
        /// ClearDefaultCondition empties it.
        /// </summary>
        private string _defaultConditionStatement;

        private string _withStatement;

        /// <summary>
        /// Base SELECT without filter, group-by or sort text; FormatSqlStatementWithJoin rebuilds
        /// it whenever the join, WITH or default condition changes.
        /// </summary>
        private string _sqlStatement;

        /// <summary>
        /// Condition text built from the current filter builder; it is emptied and rebuilt on every
        /// builder-based load.
        /// </summary>
        private string _whereConditionStatement;
    
        private string _joinConditionStatement;

        /// <summary>
        /// Cached objects aligned with _primaryKeys; null whenever the keys are null.
        /// </summary>
        private List<TItem> _items;

        /// <summary>
        /// Null means not loaded; IsLoaded, Count, indexing and enumeration all depend on it.
        /// </summary>
        private List<TPrimaryKey> _primaryKeys;

        /// <summary>
        /// Keys removed in memory after the key query runs; set only from a primary-key filter
        /// builder.
        /// </summary>
        private IEnumerable<TPrimaryKey> _withoutPrimaryKeys;

        /// <summary>
        /// When not null, only keys in this sequence survive the key query; an empty sequence
        /// removes every key.
        /// </summary>
        private IEnumerable<TPrimaryKey> _onlyPrimaryKeys;

        private List<DbParameter> _filterParameters = new List<DbParameter>();

        private List<DbParameter> _joinConditionParameters = new List<DbParameter>();

        private List<DbParameter> _withParameters = new List<DbParameter>();

        /// <summary>
        /// Stays empty until SetItemsOrder runs, so queries are unordered by default.
        /// </summary>
        private string _sortStatement = string.Empty;

        private string _groupByStatement = string.Empty;
        #endregion

        #region Ctors

        /// <summary>
        /// Runs the given statement as it stands; the key field name and data source stay null, and
        /// LoadItems(filterBuilder) throws for this collection.
        /// </summary>
        internal BusinessObjectCollection(string sqlStatement, params DbParameter[] availableParameters)
        {
            _isDirectSqlStatement = true;
            _sqlStatement = sqlStatement;
            _defaultConditionParameters = availableParameters.ToList();
            _sortingParameters = new List<DbParameter>();
        }

        internal BusinessObjectCollection(string primaryKeyFieldName, string dataSource)
            : this(primaryKeyFieldName, dataSource, string.Empty)
        {
        }

        internal BusinessObjectCollection(string primaryKeyFieldName, string dataSource, string defaultConditionStatement, params DbParameter[] defaultConditionParameters)
        {
            _filterParameters = new List<DbParameter>();
            _sortingParameters = new List<DbParameter>();
            _primaryKeyFieldName = primaryKeyFieldName;
            _dataSource = dataSource;
            _defaultConditionStatement = defaultConditionStatement;
            _defaultConditionParameters = defaultConditionParameters.ToList();
            _joinConditionParameters = new List<DbParameter>();
            _withParameters = new List<DbParameter>();

            // "where 1=1" lets every later condition start with its own " and ..." without
            // checking whether a condition came before it.
            _sqlStatement = string.Format("select {0} from {1} where 1=1 {2}", primaryKeyFieldName, dataSource, defaultConditionStatement);

        }

        #endregion

        #region Events

        /// <summary>
        /// Carries Add, Remove, Replace or Reset details together with the count after the change.
        /// </summary>
        public event EventHandler<BusinessCollectionChangedArgs> BusinessCollectionChanged;

        #endregion

        #region Public Properties

        public bool IsLoaded
        {
            get
            {
                return _primaryKeys != null;
            }
        }

        /// <summary>
        /// Throws instead of returning zero before the first load, so an unloaded collection is not
        /// mistaken for an empty one.
        /// </summary>
        public int Count
        {
            get
            {
                if (_primaryKeys == null)
                {
                    throw new InvalidOperationException();
                }
                return _primaryKeys.Count;
            }
        }

        #endregion

        #region Internal Properties

        internal List<DbParameter> DefaultConditionParameters
        {
            get
            {
                return _defaultConditionParameters;
            }
        }

        internal List<DbParameter> FilterParameters
        {
            get 
            { 
                return _filterParameters; 
            }
        }

        #endregion

        #region Protected Properties

        protected string WhereConditionStatement
        {
            get
            {
                return _whereConditionStatement;
            }
        }

        protected string DefaultConditionStatement
        {
            get
            {
                return _defaultConditionStatement;
            }
        }

        protected List<TPrimaryKey> PrimaryKeys
        {
            get
            {
                return _primaryKeys;
            }
        }

        #endregion

        #region Indexer

        /// <summary>
        /// Loads the object for that index on first access; later reads return the cached instance.
        /// </summary>
        internal TItem this[int index]
        {
            get
            {
                return GetObjectAtIndex(index);
            }
        }

        #endregion

        #region Public Methods

        public IEnumerator<TItem> GetEnumerator()
        {
            // Count is read once here, so the enumerator covers only the items present when it is
            // created, and it throws if nothing is loaded; each Current loads its object through
            // GetObjectAtIndex.
            return new BusinessObjectCollectionEnumerateor<TItem>(GetObjectAtIndex, Count);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// For builder-based collections this clears any filter text, filter parameters and key
        /// restrictions before querying; a direct-SQL collection just reruns its statement.
        /// </summary>
        public virtual IEnumerable<TPrimaryKey> LoadItems()
        {
            if (!_isDirectSqlStatement)
            {
                SetFiltersWithoutReset(null);
            }

            return LoadItemsInternal();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The statement is concatenated onto the existing condition, so it needs its own leading
        /// connective; loaded keys are not refreshed until the next load.
        /// </summary>
        internal void AddDefaultCondition(string statement, params DbParameter[] defaultConditionParameters)
        {
            _defaultConditionStatement += statement;
            _defaultConditionParameters.AddRange(defaultConditionParameters.ToList());
            FormatSqlStatementWithJoin();
        }

        /// <summary>
        /// Only rebuilds the SQL text; keys already loaded stay as they are until LoadItems or a
        /// refresh runs.
        /// </summary>
        internal void ClearDefaultCondition()
        {
            _defaultConditionStatement = string.Empty;
            _defaultConditionParameters.Clear();
            FormatSqlStatementWithJoin();
        }

        /// <summary>
        /// Runs the current statement with the extra condition and all current parameters, discards
        /// the result, and reports false if the query throws any exception.
        /// </summary>
        internal bool CheckConditionStatement(string conditionStatement, params DbParameter[] conditionParameters)
        {
            var passTest = true;

            var parameters = GetDefaultParameters();
            parameters.AddRange(conditionParameters);

            var statement = GetDefaultStatement(conditionStatement);

            try
            {
                DatabaseContext.Current.Database.ExecuteQuery(statement, false, parameters.ToArray());
            }
            catch (Exception)
            {
                passTest = false;
            }

            return passTest;
        }

        /// <summary>
        /// Returns the internal list itself, so it is null before the first load and reflects later
        /// inserts and removals.
        /// </summary>
        public IEnumerable<TPrimaryKey> GetPrimaryKeys()
        {
            return _primaryKeys;
        }

        internal TPrimaryKey GetPrimaryKeyOfIndex(int index)
        {
            return _primaryKeys[index];
        }

        internal void AddSortingParameter(DbParameter parameter)
        {
            _sortingParameters.Add(parameter);
        }

        internal void ClearSortingParameter()
        {
            _sortingParameters.Clear();
        }

        /// <summary>
        /// Reads the first column of each row; subclasses can override this to build the key
        /// differently.
        /// </summary>
        internal virtual TPrimaryKey CreatePrimaryKey(DbDataReaderData dataReaderData)
        {
            return dataReaderData.GetFirstValue<TPrimaryKey>();
        }

        /// <summary>
        /// Replaces any earlier join text and parameters; the join text is appended straight after
        /// the data source, so it needs its own leading space.
        /// </summary>
        internal void SetJoinConditionStatement(string condition, params DbParameter[] defaultConditionParameters)
        {
            _joinConditionStatement = condition;
            _joinConditionParameters = defaultConditionParameters.ToList();
            FormatSqlStatementWithJoin();
        }

        /// <summary>
        /// Replaces any earlier WITH text and parameters; the text is placed in front of the
        /// select.
        /// </summary>
        internal void SetWithStatement(string withStatement, params DbParameter[] defaultConditionParameters)
        {
            _withStatement = withStatement;
            _withParameters = defaultConditionParameters.ToList();
            FormatSqlStatementWithJoin();
        }

        /// <summary>
        /// Example: Name ascending and Id descending build " order by Name COLLATE NOCASE ASC, Id
        /// COLLATE NOCASE DESC, ", and the last two characters are then cut off; no descriptions
        /// leave the sort text empty.
        /// </summary>
        internal void SetItemsOrder(params IEnumerable<SortingDescription> descriptions)
        {
            var stringBuilderSortStatement = new StringBuilder();

            var descriptionsArray = descriptions as SortingDescription[] ?? descriptions.ToArray();
            if (descriptionsArray.Count() != 0)
            {
                stringBuilderSortStatement.Append(" order by ");
            }

            foreach (var description in descriptionsArray)
            {
                stringBuilderSortStatement.Append(description.Field);
                if (description.Direction != null)
                {
                    if (description.Direction == SortingDirection.Ascending)
                    {
                        // COLLATE NOCASE makes the order ignore letter case.
                        stringBuilderSortStatement.Append(" COLLATE NOCASE ASC, ");
                    }
                    else
                    {
                        stringBuilderSortStatement.Append(" COLLATE NOCASE DESC, ");
                    }
                }
                else
                {
                    // A description without a direction gets only a separator, so the database's
                    // default direction applies.
                    stringBuilderSortStatement.Append(" , ");
                }
            }

            // Guards the trim so that an empty builder is not shortened.
            if (!string.IsNullOrWhiteSpace(stringBuilderSortStatement.ToString()))
            {
                // Cuts the trailing two characters left by the last entry's separator.
                stringBuilderSortStatement.Remove(stringBuilderSortStatement.Length - 2, 2);
            }

            _sortStatement = stringBuilderSortStatement.ToString();
        }

        internal bool IsLoadedItems()
        {
            return _primaryKeys != null;
        }

        /// <summary>
        /// Fills every remaining null slot through Load, so all objects end up in memory; it does
        /// nothing before the first load.
        /// </summary>
        internal void LoadAllNullItems()
        {
            if (IsLoadedItems())
            {
                for (int i = 0; i < _primaryKeys.Count; i++)
                {
                    if (_items[i] == null)
                    {
                        _items[i] = Load(_primaryKeys[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Queries keys with only the given filters, then returns objects in that order, reusing
        /// cached ones when the collection is loaded and calling Load for the rest.
        /// </summary>
        internal IEnumerable<TItem> GetItemsIgnoringCurrentFilters(params Filter[] additionalFilters)
        {
            var primaryKeys = GetPrimaryKeysIgnoringCurrentFilters(additionalFilters);
            var items = new List<TItem>();
            foreach (var primaryKey in primaryKeys)
            {
                // GetObjectByInternalId also caches the loaded object in _items when the key
                // belongs to the current list.
                var item = (IsLoaded) ? GetObjectByInternalId(primaryKey) : null;
                if (item == null)
                {
                    item = Load(primaryKey);
                }
                items.Add(item);
            }

            return items;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Builds the object for one key; it is called lazily from indexing, enumeration and the
        /// load helpers.
        /// </summary>
        protected abstract TItem Load(TPrimaryKey primaryKey);

        /// <summary>
        /// Returns only objects already built, skipping unloaded slots, and an empty list before
        /// the first load.
        /// </summary>
        protected IEnumerable<TItem> GetLoadedItems()
        {
            if (_items != null)
            {
                return _items.Where(x => x != null);
            }
            else
            {
                return new List<TItem>();
            }
        }

        /// <summary>
        /// Requires a non-null builder and a collection that was not built from direct SQL; the
        /// builder's filters replace the current ones.
        /// </summary>
        protected IEnumerable<TPrimaryKey> LoadItems(BusinessObjectCollectionFilterBuilder filterBuilder)
        {
            if (filterBuilder == null)
            {
                throw new ArgumentNullException();
            }

            if (_isDirectSqlStatement)
            {
                throw new InvalidOperationException("Cannot use filterBuilder for collection created with direct SQL statement");
            }

            SetFiltersWithoutReset(filterBuilder);
            return LoadItemsInternal();
        }

        protected void RaiseBusinessCollectionChanged(BusinessCollectionChangedArgs args)
        {
            if (BusinessCollectionChanged != null)
            {
                BusinessCollectionChanged(this, args); 
            }
        }

        /// <summary>
        /// Loads keys first so that the lists exist. An item already in the list is ignored, and a
        /// new one gets a default key as a placeholder until SetPrimaryKey fills it. The event
        /// index Count - 1 is the new last position.
        /// </summary>
        protected void InsertItem(TItem item)
        {
            SetupPrimaryKeysIfRequired();
            if (!_items.Contains(item))
            {
                _items.Add(item);
                _primaryKeys.Add(default(TPrimaryKey));
                if (BusinessCollectionChanged != null)
                {
                    BusinessCollectionChanged(
                        this, 
                        new BusinessCollectionChangedArgs(
                            new NotifyCollectionChangedEventArgs(
                                NotifyCollectionChangedAction.Add, item, Count - 1),
                                Count));
                }
            }
        }

        /// <summary>
        /// Same as the single-argument overload but inserts at index; List.Insert throws when index
        /// is greater than the current count.
        /// </summary>
        protected void InsertItem(TItem item, int index)
        {
            SetupPrimaryKeysIfRequired();
            if (!_items.Contains(item))
            {
                _items.Insert(index, item);
                _primaryKeys.Insert(index, default(TPrimaryKey));
                if (BusinessCollectionChanged != null)
                {
                    BusinessCollectionChanged(
                        this, 
                        new BusinessCollectionChangedArgs(
                            new NotifyCollectionChangedEventArgs(
                                NotifyCollectionChangedAction.Add, item, index),
                                Count));
                }
            }
        }

        /// <summary>
        /// Inserts the item together with its real key, so no later SetPrimaryKey call is needed.
        /// </summary>
        protected void InsertItem(TItem item, int index, TPrimaryKey primaryKey)
        {
            SetupPrimaryKeysIfRequired();
            if (!_items.Contains(item))
            {
                _items.Insert(index, item);
                _primaryKeys.Insert(index, primaryKey);
                if (BusinessCollectionChanged != null)
                {
                    BusinessCollectionChanged(
                        this,
                        new BusinessCollectionChangedArgs(
                            new NotifyCollectionChangedEventArgs(
                                NotifyCollectionChangedAction.Add, item, index),
                                Count));
                }
            }
        }

        /// <summary>
        /// The key at the index is kept, so the new item is treated as the object for that same
        /// key.
        /// </summary>
        protected void ReplaceItem(TItem item, int index)
        {
            SetupPrimaryKeysIfRequired();
            var oldItem = _items[index];
            _items[index] = item;
            if (BusinessCollectionChanged != null)
            {
                BusinessCollectionChanged(
                    this,
                    new BusinessCollectionChangedArgs(
                        new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Replace, item, oldItem, index),
                            Count));
            }
        }

        /// <summary>
        /// Removes the same index from both lists to keep them aligned; an item that is not in the
        /// list leaves everything unchanged.
        /// </summary>
        protected void DeleteItem(TItem itemToDelete)
        {
            if (_items.Contains(itemToDelete))
            {
                var itemIndex = _items.IndexOf(itemToDelete);
                _primaryKeys.RemoveAt(itemIndex);
                _items.RemoveAt(itemIndex);

                if (BusinessCollectionChanged != null)
                {
                    BusinessCollectionChanged(
                        this,
                        new BusinessCollectionChangedArgs(
                            new NotifyCollectionChangedEventArgs(
                                NotifyCollectionChangedAction.Remove, itemToDelete, itemIndex),
                                Count));
                }
            }
        }

        /// <summary>
        /// Empties the slot so that the next read of this index calls Load again; the key stays in
        /// place.
        /// </summary>
        protected void ClearItemAtIndex(int index)
        {
            _items[index] = default(TItem);
        }

        protected int GetIndexOfItem(TItem item)
        {
            return _items.IndexOf(item);
        }

        /// <summary>
        /// The current index is looked up before any change, because the move inserts first and
        /// removes afterwards.
        /// </summary>
        protected void MoveItem(TItem itemToMove, int indexToMoveTo)
        {
            var oldIndex = _items.IndexOf(itemToMove);
            MoveItem(itemToMove, indexToMoveTo, oldIndex);
        }

        /// <summary>
        /// Returns null when the key is not in the list, loading and caching the object on first
        /// access; IndexOf matches the first equal key.
        /// </summary>
        protected TItem GetObjectByInternalId(TPrimaryKey primaryKey)
        {
            var item = default(TItem);
            if (_primaryKeys == null)
            {
                throw new InvalidOperationException();
            }

            int index = _primaryKeys.IndexOf(primaryKey);
            if (index >= 0)
            {
                if (_items[index] == null)
                {
                    _items[index] = Load(primaryKey);
                }

                item = _items[index];
            }
            return item;
        }

        /// <summary>
        /// Loads the object for the key at the same index the first time the slot is read.
        /// </summary>
        protected TItem GetObjectAtIndex(int index)
        {
            if (_primaryKeys == null)
            {
                throw new InvalidOperationException();
            }

            if (_items[index] == null)
            {
                _items[index] = Load(_primaryKeys[index]);
            }

            return _items[index];
        }

        /// <summary>
        /// Drops both caches and reruns the key query with the current statement and filters, then
        /// raises Reset with the new count.
        /// </summary>
        protected void RefreshCollectionAfterSave()
        {
            _primaryKeys = null;
            _items = null;
            SetupPrimaryKeysIfRequired();
            if (BusinessCollectionChanged != null)
            {
                BusinessCollectionChanged(
                    this,
                    new BusinessCollectionChangedArgs(
                        new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Reset), Count));
            }
        }

        protected void SetupPrimaryKeysIfRequired()
        {
            if (_primaryKeys == null)
            {
                SetupPrimaryKeys();
            }
        }

        /// <summary>
        /// Keys are read and filtered in memory before _items is sized from them, so both lists
        /// match in length; for example, 5 keys with one excluded give 4 keys and 4 null slots.
        /// </summary>
        protected void SetupPrimaryKeys()
        {
            var parameters = GetDefaultParameters();
            var statement = GetDefaultStatement();
            using (var dataReader = DatabaseContext.Current.Database.ExecuteQuery(statement, false, parameters.ToArray()))
            {
                _primaryKeys = dataReader.Select(CreatePrimaryKey).ToList();
                SetFilterPrimaryKey();
                _items = _primaryKeys.Select(x => (TItem)null).ToList();
            }
        }

        private void SetFilterPrimaryKey()
        {
            if (_withoutPrimaryKeys != null)
            {
                // The loop reads _withoutPrimaryKeys, not _primaryKeys, so removing from
                // _primaryKeys while iterating is allowed; List.Remove drops only the first equal
                // key.
                foreach (var primaryKey in _withoutPrimaryKeys.Where(x => _primaryKeys.Contains(x)))
                {
                    _primaryKeys.Remove(primaryKey);
                }
            }

            if (_onlyPrimaryKeys != null)
            {
                // ToList copies the keys to drop first, because the loop removes from the same
                // list the query reads.
                foreach (var primaryKey in _primaryKeys.Where(x => !_onlyPrimaryKeys.Contains(x)).ToList())
                {
                    _primaryKeys.Remove(primaryKey);
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the key query from the base statement plus only the given filters, leaving out
        /// the current filter text while still sending all current parameters; a null array runs
        /// the bare base statement without group-by or sort.
        /// </summary>
        private IEnumerable<TPrimaryKey> GetPrimaryKeysIgnoringCurrentFilters(params Filter[] additionalFilters)
        {
            var primaryKeys = new List<TPrimaryKey>();

            var parameters = GetDefaultParameters();
            var statement = _sqlStatement;
          
            if (additionalFilters != null)
            {
                var buidStatement = string.Empty;
                SetFilters(additionalFilters, ref buidStatement, ref parameters);

                statement = (_sqlStatement + (string.IsNullOrWhiteSpace(buidStatement) ? string.Empty : buidStatement) + _groupByStatement + _sortStatement);
            }

            using (var dataReaderProperties = DatabaseContext.Current.Database.ExecuteQuery(statement, false, parameters.ToArray()))
            {
                primaryKeys.AddRange(dataReaderProperties.Select(CreatePrimaryKey));
            }
            return primaryKeys;
        }

        /// <summary>
        /// Builds a new list on every call in a fixed order: default, join, WITH, filter and
        /// sorting parameters; callers can add to it without touching the fields.
        /// </summary>
        private List<DbParameter> GetDefaultParameters()
        {
            var defaultConditionParameters = _defaultConditionParameters.ToList();
            defaultConditionParameters.AddRange(_joinConditionParameters);
            defaultConditionParameters.AddRange(_withParameters);
            defaultConditionParameters.AddRange(_filterParameters);
            defaultConditionParameters.AddRange(_sortingParameters);
            return defaultConditionParameters;
        }

        /// <summary>
        /// Joins base statement, filter text, the optional extra condition, group-by and order-by,
        /// in that order.
        /// </summary>
        private string GetDefaultStatement(string additionalWhereParameter = null)
        {
            return (_sqlStatement + _whereConditionStatement + (string.IsNullOrWhiteSpace(additionalWhereParameter) ? string.Empty : additionalWhereParameter) + _groupByStatement + _sortStatement);
        }

        /// <summary>
        /// Replaces any earlier grouping; the text is used by every later query.
        /// </summary>
        protected void SetItemsGroup(string itemField)
        {
            _groupByStatement = " group by " + itemField;
        }

        /// <summary>
        /// Fills the placeholder key left by InsertItem; an item that is not in the list is
        /// ignored.
        /// </summary>
        protected void SetPrimaryKey(TItem item, TPrimaryKey primaryKey)
        {
            var index = GetIndexOfItem(item);
            if (index > -1)
            {
                _primaryKeys[index] = primaryKey;
            }
        }

        private void FormatSqlStatementWithJoin()
        {
            // A null WITH text formats as empty, giving for example " select Id from Person where
            // 1=1 " with no join or condition.
            _sqlStatement = string.Format("{0} select {1} from {2} where 1=1 {3}", _withStatement, _primaryKeyFieldName, _dataSource + _joinConditionStatement, _defaultConditionStatement);
        }

        /// <summary>
        /// Inserting before removing keeps the object in the lists the whole time; the old index is
        /// then corrected for the shift.
        /// </summary>
        private void MoveItem(TItem itemToMove, int indexToMoveTo, int oldIndex)
        {
            InsertAtNewIndex(itemToMove, indexToMoveTo);
            oldIndex = ChangeIndexIfWasMovedBackwards(indexToMoveTo, oldIndex);
            RemoveAtOldIndex(oldIndex);
        }

        private void RemoveAtOldIndex(int oldIndex)
        {
            _items.RemoveAt(oldIndex);
            _primaryKeys.RemoveAt(oldIndex);
        }

        private void InsertAtNewIndex(TItem itemToMove, int indexToMoveTo)
        {
            // The key is copied before the item is inserted, so IndexOf still sees the unshifted
            // item list.
            _primaryKeys.Insert(indexToMoveTo, _primaryKeys[_items.IndexOf(itemToMove)]);
            _items.Insert(indexToMoveTo, itemToMove);
        }

        /// <summary>
        /// Example: for [A,B,C], moving C from 2 to 0 inserts to give [C,A,B,C], 0 &lt;= 2 makes
        /// the old index 3, and removing it gives [C,A,B].
        /// </summary>
        private static int ChangeIndexIfWasMovedBackwards(int indexToMoveTo, int oldIndex)
        {
            if (indexToMoveTo <= oldIndex)
            {
                oldIndex++;
            }

            return oldIndex;
        }

        /// <summary>
        /// A null builder clears all filtering; a builder that reports IsPrimaryKeyFilter must be a
        /// BusinessObjectCollectionPrimaryKeyFilterBuilder of the same key type, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private void SetFiltersWithoutReset(BusinessObjectCollectionFilterBuilder filterBuilder)
        {
            _whereConditionStatement = string.Empty;
            _filterParameters.Clear();
            _items = null;
            _primaryKeys = null;

            _withoutPrimaryKeys = (filterBuilder != null && filterBuilder.IsPrimaryKeyFilter) ? ((BusinessObjectCollectionPrimaryKeyFilterBuilder<TPrimaryKey>)filterBuilder).WithoutPrimaryKeys : null;
            _onlyPrimaryKeys = (filterBuilder != null && filterBuilder.IsPrimaryKeyFilter) ? ((BusinessObjectCollectionPrimaryKeyFilterBuilder<TPrimaryKey>)filterBuilder).OnlyPrimaryKeys : null;

            SetFilters(filterBuilder != null ? filterBuilder.GetFilters().ToArray() : new Filter[0], ref _whereConditionStatement, ref _filterParameters);
        }

        /// <summary>
        /// Appends each filter's where text and parameters in list order onto the given values, so
        /// callers pass either the fields or local copies.
        /// </summary>
        private void SetFilters(Filter[] filters, ref string whereStatement, ref List<DbParameter> parameters)
        {
            foreach (var filter in filters)
            {
                whereStatement += filter.WhereStatement;
                foreach (var parameter in filter.Parameters)
                {
                    parameters.Add(parameter);
                }
            }
        }

        /// <summary>
        /// Always reruns the key query, raises Reset, and returns the internal key list itself.
        /// </summary>
        private IEnumerable<TPrimaryKey> LoadItemsInternal()
        {
            _items = null;
            _primaryKeys = null;
            SetupPrimaryKeysIfRequired();
        
            if (BusinessCollectionChanged != null)
            {
                BusinessCollectionChanged(this, new BusinessCollectionChangedArgs(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), Count));

            }

            return _primaryKeys;
        }
        #endregion
    }

    /// <summary>
    /// Walks indexes 0 to count - 1 and fetches each element through the callback; the count is
    /// fixed when it is constructed.
    /// </summary>
    internal class BusinessObjectCollectionEnumerateor<TItem> : IEnumerator<TItem>
        where TItem : class
    {
        #region Fields
        private readonly Func<int, TItem> _getCurrentFunc;
        private readonly int _count;
        private int _eunmeratorPosition = -1;
        #endregion

        #region Constructors
        public BusinessObjectCollectionEnumerateor(Func<int, TItem> getCurrentFunc, int count)
        {
            _getCurrentFunc = getCurrentFunc;
            _count = count;
        }
        #endregion

        #region Internal Methods

        internal int EunmeratorPosition
        {
            get
            {
                return _eunmeratorPosition;
            }
        }
        #endregion

        #region IEnumerator<TItem>

        public TItem Current
        {
            get
            {
                // Calls the callback on every read, so the first read of a position can trigger
                // Load for that element.
                return _getCurrentFunc.Invoke(_eunmeratorPosition);
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // Only rewinds the position; there is nothing to release.
            _eunmeratorPosition = -1;
        }

        #endregion

        #region IEnumerator Methods
        public bool MoveNext()
        {
            // The position keeps rising after the end, and MoveNext returns false from then on.
            _eunmeratorPosition++;
            return _eunmeratorPosition < _count;
        }

        public void Reset()
        {
            _eunmeratorPosition = -1;
        }

        #endregion
    }
}
