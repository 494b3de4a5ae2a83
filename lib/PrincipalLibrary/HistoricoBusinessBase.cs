using System;
using Csla;

namespace PrincipalLibrary.Historicos
{
  /// <summary>Base of the business objects whose changes are kept in the history.</summary>
  [Serializable()]
  public abstract class HistoricoBusinessBase<T> : BusinessBase<T> where T : HistoricoBusinessBase<T>
  {
    /// <summary>Fields were set directly: marks the object changed and checks all its rules again.</summary>
    protected void AttributesHaveChanged()
    {
      ValidationRules.CheckRules();
      MarkDirty();
      OnPropertyChanged(string.Empty);
    }
  }
}
