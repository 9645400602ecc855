namespace RenreNor.Core
{
  using System;
  
  #region RESOURCE XML FILE

  
  public class ResxResource : System.ComponentModel.INotifyPropertyChanged
  {
    private string name = string.Empty;
    private string translation = string.Empty;
    private string comment = string.Empty;
    private string type = string.Empty;
    private string mimeType = string.Empty;

    public string Name
    {
      get { return name; }
      set { 
        name = value;
        OnPropertyChanged("Name");
        
      }
    }

    public string Translation
    {
      get { return translation; }
      set
      {
        translation = value;
        OnPropertyChanged("Translation");        
      }
    }

    public string Comment
    {
      get { return comment; }
      set
      {
        comment = value;
        OnPropertyChanged("Comment");   
      }
    }

    public string Type
    {
      get { return type; }
      set
      {
        type = value;
        OnPropertyChanged("Type");   
      }
    }

    public string MimeType
    {
      get { return mimeType; }
      set
      {
        mimeType = value;
        OnPropertyChanged("MimeType");   
      }
    }

    
    /// <summary>
    /// Initializes a new instance of the <see cref="ResxResource"/> class.
    /// </summary>
    public ResxResource()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ResxResource"/> class.
    /// </summary>
    /// <param name="name"> The name.</param>
    /// <param name="translation"> The translation.</param>
    /// <param name="comment"> The comment.</param>
    public ResxResource(string name, string translation, string comment)
    {
      this.name = name;
      this.translation = translation;
      this.comment = comment;
    }

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="ResxResource"/>
    /// class.
    /// </summary>
    /// <param name="name"> The name.</param>
    /// <param name="translation"> The translation.</param>
    /// <param name="comment"> The comment.</param>
    /// <param name="type"> The type.</param>
    /// <param name="mimeType"> Type of the MIME.</param>
    public ResxResource(string name, string translation, string comment, string type, string mimeType)
    {
      this.name = name;
      this.translation = translation;
      this.comment = comment;
      this.type = type;
      this.mimeType = mimeType;
    }

    #region INotifyPropertyChanged Members

    /// <summary>
    /// Called when [property changed].
    /// </summary>
    /// <param name="strPropertyName"> Name of the STR property.</param>
    protected virtual void OnPropertyChanged(string strPropertyName)
    {
      if (PropertyChangedEvent != null) {
        PropertyChangedEvent(this, new System.ComponentModel.PropertyChangedEventArgs(strPropertyName));
      }
    }

    private System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent;
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        PropertyChangedEvent += value;
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        PropertyChangedEvent -= value;
      }
    }
    #endregion
  }

  #endregion
}
