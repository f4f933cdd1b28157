namespace LayerView
{
  using System;

  /// <summary>
  /// Carries the session whose contents just changed.
  /// </summary>
  public class SessionsEventArgs : EventArgs
  {
    public SessionsEventArgs(Session s)
    {
      m_s = s;
    }

    private Session m_s;
    public Session Session
    {
      get{return m_s;}
    }
  }

}
