// Stand-in for CSLA.NET 3.x (namespaces Csla, Csla.Core, Csla.Data, Csla.Validation), written from
// FiscalLibrary's calls: a local, in-process data portal, object state, validation rules, read-only and
// name/value lists, SmartDate and SafeDataReader. Only the members FiscalLibrary calls, with what they mean
// (PropertyHasChanged notifies PropertyChanged, IsReadOnly guards the lists), plus what the product's own
// build of CSLA had (HasData, ReadData, the database exceptions, GuidRequired, ...).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Principal;
using System.Threading;
using Csla.Data;
using Csla.Validation;

namespace Csla
{
  /// <summary>Runs the data access methods of the business classes in this process.</summary>
  public static class DataPortal
  {
    public static T Create<T>() { return (T)Run(typeof(T), "DataPortal_Create", null); }
    public static T Create<T>(object criteria) { return (T)Run(typeof(T), "DataPortal_Create", criteria); }
    public static T Fetch<T>(object criteria) { return (T)Run(typeof(T), "DataPortal_Fetch", criteria); }

    public static void Delete(object criteria)
    {
      // The business type is taken only from the class the criteria is nested in; CSLA also takes
      // it from a criteria implementing ICriteria, and here a criteria declared outside any class
      // gives a null type.
      Type type = criteria.GetType().DeclaringType;
      Run(type, "DataPortal_Delete", criteria);
    }

    public static T Execute<T>(T command) where T : CommandBase
    {
      Call(command, "DataPortal_Execute", null);
      return command;
    }

    static object Run(Type type, string method, object criteria)
    {
      object obj = Activator.CreateInstance(type, true);
      // Only the named method runs; CSLA's data portal also calls DataPortal_OnDataPortalInvoke,
      // DataPortal_OnDataPortalInvokeComplete and, on failure, DataPortal_OnDataPortalException
      // around it, which this stub never calls.
      Call(obj, method, criteria);
      Core.BusinessBase bo = obj as Core.BusinessBase;
      if (bo != null)
      {
        if (method == "DataPortal_Create") bo.MarkNewInternal();
        else if (method == "DataPortal_Fetch") bo.MarkOldInternal();
      }
      return obj;
    }

    /// <summary>Calls the object's own method of that name whose parameter takes the criteria (none for null).</summary>
    internal static void Call(object obj, string name, object criteria)
    {
      MethodInfo found = FindMethod(obj.GetType(), name, criteria);
      if (found == null)
        throw new NotSupportedException(string.Format("{0}.{1}({2}) não implementado", obj.GetType().Name, name, criteria == null ? "" : criteria.GetType().Name));
      try
      {
        found.Invoke(obj, found.GetParameters().Length == 0 ? null : new object[] { criteria });
      }
      catch (TargetInvocationException ex)
      {
        // The method's own exception is rethrown unwrapped, keeping its stack trace; CSLA's data
        // portal instead throws a DataPortalException that carries it as BusinessException.
        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
      }
    }

    static MethodInfo FindMethod(Type type, string name, object criteria)
    {
      for (Type t = type; t != null; t = t.BaseType)
      {
        foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
          if (m.Name != name) continue;
          ParameterInfo[] p = m.GetParameters();
          if (criteria == null && p.Length == 0) return m;
          if (criteria != null && p.Length == 1 && p[0].ParameterType.IsInstanceOfType(criteria)) return m;
        }
      }
      return null;
    }
  }

  [Serializable]
  public abstract class BusinessBase<T> : Core.BusinessBase where T : BusinessBase<T>
  {
    /// <summary>Inserts a new object, updates a changed one or deletes one marked for deletion.</summary>
    public virtual T Save()
    {
      if (IsDeleted)
      {
        if (!IsNew) DataPortal.Call(this, "DataPortal_DeleteSelf", null);
        MarkNew();
      }
      else
      {
        if (!IsValid) throw new ValidationException(string.Format("Objeto não é válido: {0}", BrokenRulesCollection));
        if (IsNew) DataPortal.Call(this, "DataPortal_Insert", null);
        else if (IsDirty) DataPortal.Call(this, "DataPortal_Update", null);
        MarkOld();
      }
      return (T)this;
    }

    protected virtual void DataPortal_Create() { ValidationRules.CheckRules(); }
    protected virtual void DataPortal_Insert() { throw new NotSupportedException("DataPortal_Insert"); }
    protected virtual void DataPortal_Update() { throw new NotSupportedException("DataPortal_Update"); }
    protected virtual void DataPortal_DeleteSelf() { throw new NotSupportedException("DataPortal_DeleteSelf"); }
  }

  [Serializable]
  public abstract class ReadOnlyBase<T> where T : ReadOnlyBase<T>
  {
    public bool HasData { get; private set; }

    protected virtual object GetIdValue() { return null; }

    /// <summary>Reads the first row: true when there was one.</summary>
    protected bool ReadData(SafeDataReader dr)
    {
      HasData = dr.Read();
      return HasData;
    }

  }

  [Serializable]
  public abstract class ReadOnlyListBase<T, C> : Core.ReadOnlyBindingList<C> where T : ReadOnlyListBase<T, C>
  {
  }

  [Serializable]
  public abstract class NameValueListBase<K, V> : Core.ReadOnlyBindingList<NameValueListBase<K, V>.NameValuePair>
  {
    [Serializable]
    public class NameValuePair
    {
      public NameValuePair(K key, V value) { Key = key; Value = value; }
      public K Key { get; private set; }
      public V Value { get; private set; }
    }

    protected NameValueListBase() { }

    public V Value(K key)
    {
      foreach (NameValuePair item in this)
        if (Equals(item.Key, key)) return item.Value;
      return default(V);
    }

    public bool ContainsKey(K key) { return this.Any(i => Equals(i.Key, key)); }
    public bool ContainsValue(V value) { return this.Any(i => Equals(i.Value, value)); }
  }

  [Serializable]
  public abstract class CommandBase
  {
    protected virtual void DataPortal_Execute() { throw new NotSupportedException("DataPortal_Execute"); }
  }

  /// <summary>A list view over another list (CSLA's sortable view).</summary>
  [Serializable]
  public class SortedBindingList<T> : BindingList<T>
  {
    public SortedBindingList(IList<T> list) : base(list) { }
  }

  public static class ApplicationContext
  {
    /// <summary>The current principal; an anonymous one without roles when none was set.</summary>
    public static IPrincipal User
    {
      get { return Thread.CurrentPrincipal ?? new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]); }
      set { Thread.CurrentPrincipal = value; }
    }
  }

  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RunLocalAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class NotUndoableAttribute : Attribute { }

  [Serializable]
  public class DataReaderException : Exception
  {
    public DataReaderException(Exception inner) : base("Erro ao ler os dados: " + inner.Message, inner) { }
  }

  [Serializable]
  public class DatabaseConnectionException : Exception
  {
    public DatabaseConnectionException(IDbConnection connection, Exception inner)
      : base("Erro ao conectar ao banco de dados: " + inner.Message, inner) { }
  }

  [Serializable]
  public class DatabaseValidationException : Exception
  {
    public DatabaseValidationException(string message) : base(message) { }
  }

  [Serializable]
  public class RowNotFoundException : Exception
  {
    public RowNotFoundException() : base("Registro não encontrado") { }
  }

  /// <summary>A date that can be empty (the minimum or the maximum date).</summary>
  [Serializable]
  public struct SmartDate
  {
    DateTime _date;
    bool _emptyIsMax;

    public SmartDate(bool emptyIsMin) { _emptyIsMax = !emptyIsMin; _date = emptyIsMin ? DateTime.MinValue : DateTime.MaxValue; }
    public SmartDate(DateTime value) : this(value, true) { }
    public SmartDate(DateTime value, bool emptyIsMin) { _emptyIsMax = !emptyIsMin; _date = value; }

    public DateTime Date { get { return _date; } }
    public bool EmptyIsMin { get { return !_emptyIsMax; } }
    public bool IsEmpty { get { return EmptyIsMin ? _date == DateTime.MinValue : _date == DateTime.MaxValue; } }
    public object DBValue { get { return IsEmpty ? (object)DBNull.Value : _date; } }

    /// <summary>The short date in the current culture; "" when empty. Set parses it the same way.</summary>
    public string Text
    {
      get { return IsEmpty ? string.Empty : _date.ToString("d", CultureInfo.CurrentCulture); }
      set
      {
        // Only DateTime.Parse is used: CSLA's SmartDate also accepts shortcut entries for today,
        // yesterday and tomorrow, which throw a FormatException here.
        if (string.IsNullOrWhiteSpace(value)) _date = EmptyIsMin ? DateTime.MinValue : DateTime.MaxValue;
        else _date = DateTime.Parse(value, CultureInfo.CurrentCulture);
      }
    }

    /// <summary>
    /// Only a string is compared, through Text; CSLA's SmartDate also compares another SmartDate or
    /// a DateTime, which here are never equal, not even a SmartDate to a boxed copy of itself.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is string) return Text == (string)obj;
      return false;
    }

    public override int GetHashCode() { return _date.GetHashCode(); }
    public override string ToString() { return Text; }
  }
}

namespace Csla.Core
{
  public interface IReportTotalRowCount
  {
    int TotalRowCount { get; }
  }

  /// <summary>A binding list that refuses changes while IsReadOnly.</summary>
  [Serializable]
  public abstract class ReadOnlyBindingList<C> : BindingList<C>
  {
    protected ReadOnlyBindingList() { IsReadOnly = true; }

    public bool IsReadOnly { get; protected set; }

    void Check() { if (IsReadOnly) throw new NotSupportedException("A lista é somente leitura"); }
    protected override void InsertItem(int index, C item) { Check(); base.InsertItem(index, item); }
    protected override void RemoveItem(int index) { Check(); base.RemoveItem(index); }
    protected override void SetItem(int index, C item) { Check(); base.SetItem(index, item); }
    protected override void ClearItems() { Check(); base.ClearItems(); }
  }

  /// <summary>Object state (new, dirty, deleted), validation and change notification.</summary>
  [Serializable]
  public abstract class BusinessBase : INotifyPropertyChanged
  {
    bool _isNew = true;
    bool _isDirty = true;
    bool _isDeleted;
    [NonSerialized] ValidationRules _validationRules;

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    public bool IsNew { get { return _isNew; } }
    public virtual bool IsDirty { get { return _isDirty; } }
    public bool IsDeleted { get { return _isDeleted; } }
    public virtual bool IsValid { get { return ValidationRules.IsValid; } }
    public bool HasData { get; private set; }
    public BrokenRulesCollection BrokenRulesCollection { get { return ValidationRules.BrokenRules; } }

    protected ValidationRules ValidationRules
    {
      get
      {
        if (_validationRules == null)
        {
          _validationRules = new ValidationRules(this);
          AddBusinessRules();
          AddInstanceBusinessRules();
        }
        return _validationRules;
      }
    }

    protected virtual object GetIdValue() { return null; }
    protected virtual void AddBusinessRules() { }
    protected virtual void AddInstanceBusinessRules() { }

    protected void MarkOld() { _isNew = false; _isDirty = false; }
    protected void MarkNew() { _isNew = true; _isDeleted = false; _isDirty = true; }
    protected void MarkDirty() { _isDirty = true; }
    internal void MarkOldInternal() { MarkOld(); }
    internal void MarkNewInternal() { MarkNew(); }

    /// <summary>Marks the object for deletion on the next Save.</summary>
    public void Delete() { _isDeleted = true; _isDirty = true; }

    /// <summary>Ends an edit (no undo levels are kept here).</summary>
    public void ApplyEdit() { }

    protected virtual void PropertyHasChanged(string propertyName)
    {
      ValidationRules.CheckRules(propertyName);
      MarkDirty();
      OnPropertyChanged(propertyName);
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>Reads the first row: true when there was one.</summary>
    protected bool ReadData(SafeDataReader dr)
    {
      HasData = dr.Read();
      return HasData;
    }

  }
}
