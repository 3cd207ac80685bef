namespace DesignInfoFileXML { 
  
  /// <summary>
  /// This enumeration defines different types of storing design information in xml.
  /// </summary>
  public enum InfoType
  {
    /// <summary>
    /// This is the sole member and has value zero, so it is also the default.
    /// </summary>
    ToothModelDesignInfo
  }
}
