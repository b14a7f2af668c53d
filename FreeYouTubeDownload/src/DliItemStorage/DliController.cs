/*
 * Saves download items to an XML file in a data folder and reads them back. Saving writes the
 * entries of Items, then earlier entries of the shared view collection, as item or playlist
 * elements whose attributes hold item fields. It also saves thumbnails as image files beside the
 * XML. Loading walks the same file through the single reader field, using a chain of Read helpers
 * that throw XmlException on any unexpected node. Entries in Ready state only add their URL to
 * itemUrls; Completed, Cancelled and Failed entries become DliItem objects in Items.
 * LoadWithLogging must run before GetItemUrls or JoinItemUrls, because itemUrls is created only
 * during a load.
 */
using App.Presets;
using AlnoZa.Controls;
using AlnoZa.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;

namespace DliItemStorage
{
  internal class DliController
  {
    /// <summary>
    /// Element and attribute names are stored as object and cast to string at each use; the static
    /// constructor fills every one from the string table.
    /// </summary>
    public static readonly object RootElementName;
    public static readonly object VersionAttributeName;
    public static readonly object ItemElementName;
    public static readonly object PlaylistElementName;
    public static readonly object EntriesElementName;
    public static readonly object InfoElementName;
    public static readonly object SourceElementName;
    public static readonly object SubItemElementName;
    public static readonly object GroupElementName;
    public static readonly object ItemNameAttributeName;
    public static readonly object VideoCountAttributeName;
    public static readonly object CheckedVideoCountAttributeName;
    public static readonly object EstimatedSizeAttributeName;
    public static readonly object DefaultFormatAttributeName;
    public static readonly object KindAttributeName;
    public static readonly object StateAttributeName;
    public static readonly object StatusAttributeName;
    public static readonly object UrlAttributeName;
    public static readonly object TitleAttributeName;
    public static readonly object DurationAttributeName;
    public static readonly object SelectedFormatAttributeName;
    public static readonly object ImageAttributeName;
    public static readonly object OutputFileAttributeName;
    public static readonly object CheckedAttributeName;
    public static readonly object LastErrorAttributeName;
    public static readonly object LastErrorMessageAttributeName;

    /// <summary>
    /// Filled by a load with the finished entries, and written first on save. A failed load leaves
    /// it empty.
    /// </summary>
    public List<DliItem> Items = new List<DliItem>();

    /// <summary>
    /// Shared by all instances and created by the first constructor call, so it must not be used
    /// before a controller exists.
    /// </summary>
    private static ILogWriter log;
    private static readonly object DataFolderName;
    private static readonly object FormatVersion;
    private string dataFolder;
    private string dataFile;
    /// <summary>
    /// Assigned only inside LoadFromXml and closed at its end. Every Read helper works on its
    /// current position, so they must run in the order LoadFromXml calls them.
    /// </summary>
    private XmlTextReader reader;
    /// <summary>
    /// Null until the first load. Each load replaces it with a new list of Ready-state URLs.
    /// </summary>
    private List<string> itemUrls;
    /// <summary>
    /// The caller's view collection. SaveToXml writes the entries that come before the current
    /// item, skipping those already in Items.
    /// </summary>
    private DliView.DliItemCollection viewItems;
    /// <summary>
    /// Its index in viewItems sets where SaveToXml starts its backward pass over the view
    /// collection.
    /// </summary>
    private DliItem currentItem;

    public DliItem GetCurrentItem() => this.currentItem;

    public void SetCurrentItem(DliItem item) => this.currentItem = item;

    public DliController(DliView.DliItemCollection viewItems, string baseFolder)
    {
      // The logger is created lazily, so later instances reuse the one built by the first
      // constructor.
      if (log == null)
        log = AlnoZa.AppFx.Logger.GetLogger(typeof (DliController).Name);
      this.viewItems = viewItems;
      this.dataFolder = Path.Combine(baseFolder, (string) DataFolderName);
      // The XML file lives inside the data folder. Its name is the folder name plus a suffix from
      // the string table.
      this.dataFile = Path.Combine(this.dataFolder, (string) DataFolderName + LocalizedText.StringTable.GetString(30842));
    }

    public IList<string> GetItemUrls() => this.itemUrls.AsReadOnly();

    /// <summary>
    /// Joins the URLs with a separator from the string table, for example "a" then "b" gives "a" +
    /// separator + "b". The result is null when the list is empty. A separator is added only after
    /// the accumulated text is non-empty, so leading empty URLs add none.
    /// </summary>
    public string JoinItemUrls()
    {
      string str = null;
      foreach (string url in this.itemUrls)
      {
        if (!string.IsNullOrEmpty(str))
          str += LocalizedText.StringTable.GetString(30854);
        str += url;
      }
      return str;
    }

    public void ClearItems()
    {
      this.Items.Clear();
      // Clearing the current item makes the next save start from the last view entry instead of a
      // stale position.
      this.SetCurrentItem(null);
    }

    public void EmptyDataFolder()
    {
      if (log.IsInfoEnabled)
        log.Info(LocalizedText.StringTable.GetString(30862));
      // Removes the saved XML file and the thumbnail images that SaveToXml wrote into the data
      // folder.
      FileUtils.EmptyDirectory(this.dataFolder, null);
    }

    public void LoadWithLogging()
    {
      if (log.IsDebugEnabled)
        log.Debug(LocalizedText.StringTable.GetString(30904));
      this.LoadFromXml();
      if (log.IsDebugEnabled)
        log.Debug(LocalizedText.StringTable.GetString(30922));
    }

    /// <summary>
    /// Prohibiting DTDs makes the reader reject a document type declaration instead of processing
    /// it.
    /// </summary>
    private void LoadFromXml()
    {
      try
      {
        this.reader = new XmlTextReader(this.dataFile);
        this.reader.DtdProcessing = DtdProcessing.Prohibit;
      }
      catch (Exception ex)
      {
        if (log.IsErrorEnabled)
          log.Error(string.Format(LocalizedText.StringTable.GetString(30940), ex.Message));
      }
      try
      {
        // The URL list and Items are reset on every load, so repeated loads do not pile up
        // entries.
        this.itemUrls = new List<string>();
        this.Items.Clear();
        this.ReadXmlDeclaration();
        this.ReadStartElement((string) RootElementName);
        // The expected order is declaration, then root start, then root content; each step throws
        // XmlException when the next node does not match.
        this.ReadRootContent();
      }
      catch (XmlException ex)
      {
        if (log.IsErrorEnabled)
          log.Error(string.Format(LocalizedText.StringTable.GetString(31098), ex.Message));
        // On a parse error Items is emptied, but itemUrls keeps any URLs collected before the
        // error.
        this.Items.Clear();
      }
      catch
      {
        if (log.IsErrorEnabled)
          log.Error(LocalizedText.StringTable.GetString(31256));
        this.Items.Clear();
      }
      finally
      {
        // Runs on success and on failure, so the file handle is released either way.
        this.reader.Close();
      }
    }

    private void ReadXmlDeclaration()
    {
      // The first node must be the XML declaration, which SaveToXml writes through
      // WriteStartDocument.
      this.reader.Read();
      if (this.reader.NodeType != XmlNodeType.XmlDeclaration)
        throw new XmlException(LocalizedText.StringTable.GetString(31338));
    }

    private void ReadStartElement(string name)
    {
      this.reader.Read();
      // IsStartElement moves past comments and whitespace before it compares the element name.
      if (!this.reader.IsStartElement(name))
        throw new XmlException(LocalizedText.StringTable.GetString(31400) + name);
    }

    /// <summary>
    /// Reads every remaining node. Known start elements become items, known end elements are passed
    /// over, and the root end tag sets rootClosed. A file that ends without that tag is rejected.
    /// </summary>
    private void ReadRootContent()
    {
      bool rootClosed = false;
      while (this.reader.Read())
      {
        XmlNodeType nodeType = this.reader.NodeType;
        if (nodeType == XmlNodeType.Element)
        {
          if (!this.IsKnownElement(this.reader.Name))
            throw new XmlException(LocalizedText.StringTable.GetString(31470) + this.reader.Name);
          int kind;
          // A missing or non-numeric kind comes back as 0 from ParseInt, so it is treated like a
          // single item.
          this.ParseInt(this.reader.GetAttribute((string) KindAttributeName), out kind);
          this.ReadItem(kind);
        }
        else if (nodeType == XmlNodeType.EndElement)
        {
          // The root name is not in IsKnownElement's list, which is how the root's end tag is told
          // apart from item and playlist end tags.
          if (!this.IsKnownElement(this.reader.Name))
          {
            if (!this.reader.Name.Equals((string) RootElementName))
              throw new XmlException(LocalizedText.StringTable.GetString(31524) + this.reader.Name);
            rootClosed = true;
          }
        }
        else if (nodeType != XmlNodeType.Comment && nodeType != XmlNodeType.Whitespace)
          throw new XmlException(LocalizedText.StringTable.GetString(31574) + nodeType.ToString());
        // Pumps the Windows message queue after each node, so event handlers can run while a large
        // file loads.
        System.Windows.Forms.Application.DoEvents();
      }
      if (!rootClosed)
        throw new XmlException(LocalizedText.StringTable.GetString(31620));
    }

    /// <summary>
    /// A Ready entry only records its URL; when its kind is above 0, its child elements are read
    /// past without being used. Finished entries become DliItem objects. Kind 0 reads attributes,
    /// kind 1 reads the playlist with its sub-items, and any other kind keeps only the URL and
    /// state.
    /// </summary>
    private void ReadItem(int kind)
    {
      DliItem.ItemState state = this.ParseState(this.reader.GetAttribute((string) StateAttributeName));
      if (state == DliItem.ItemState.Ready)
      {
        this.itemUrls.Add(this.reader.GetAttribute((string) UrlAttributeName));
        if (kind > 0)
          this.SkipPlaylistContent();
        return;
      }
      if (state != DliItem.ItemState.Completed && state != DliItem.ItemState.Cancelled && state != DliItem.ItemState.Failed)
        return;
      DliItem item = new DliItem(this.reader.GetAttribute((string) UrlAttributeName));
      item.State = state;
      if (kind == 0)
        this.ReadItemAttributes(item, false);
      else if (kind == 1)
        this.ReadPlaylistContent(item);
      this.Items.Add(item);
    }

    /// <summary>
    /// Copies the current element's attributes onto the item without moving the reader. The
    /// thumbnail is loaded from the path in the image attribute. Any failure there, such as an
    /// empty path or a missing file, is swallowed and leaves Image unset.
    /// </summary>
    private void ReadItemAttributes(DliItem item, bool belongsToPlaylist)
    {
      string title = this.reader.GetAttribute((string) TitleAttributeName);
      string duration = this.reader.GetAttribute((string) DurationAttributeName);
      string selectedFormat = this.reader.GetAttribute((string) SelectedFormatAttributeName);
      string imageFile = this.reader.GetAttribute((string) ImageAttributeName);
      string status = this.reader.GetAttribute((string) StatusAttributeName);
      string outputFile = this.reader.GetAttribute((string) OutputFileAttributeName);
      string lastErrorMessage = this.reader.GetAttribute((string) LastErrorMessageAttributeName);
      string estimatedSize = this.reader.GetAttribute((string) EstimatedSizeAttributeName);
      ulong lastError = 0;
      item.Title = title;
      item.Duration = duration;
      item.SelectedFormat = selectedFormat;
      item.EstimatedSize = estimatedSize;
      try
      {
        // The error code is parsed before the image is loaded, so an image failure in the same try
        // block does not lose it. A missing value leaves 0.
        ulong.TryParse(this.reader.GetAttribute((string) LastErrorAttributeName), out lastError);
        item.Image = Image.FromStream(new MemoryStream(File.ReadAllBytes(imageFile)));
      }
      catch (Exception)
      {
      }
      DliItemInfo info = new DliItemInfo();
      info.InfoDetectedSuccessfully = true;
      info.BelongsToPlaylist = belongsToPlaylist;
      info.OutputFullFileName = outputFile;
      // Sub-items carry their own checked flag and state. A checked value of exactly 1 gives true,
      // and a missing value parses to 0, giving false.
      if (belongsToPlaylist)
      {
        int checkedValue;
        this.ParseInt(this.reader.GetAttribute((string) CheckedAttributeName), out checkedValue);
        item.Checked = checkedValue == 1;
        item.State = this.ParseState(this.reader.GetAttribute((string) StateAttributeName));
      }
      item.Status = status;
      info.LastError = lastError;
      info.LastErrorMessage = lastErrorMessage;
      // Later code reaches the parsed details through UserData.
      item.UserData = (object) info;
    }

    /// <summary>
    /// The playlist's own attributes are read first, while the reader still sits on the playlist
    /// element. Each child element then becomes a sub-item. The method returns at the playlist's
    /// end tag and passes over item end tags.
    /// </summary>
    private void ReadPlaylistContent(DliItem playlist)
    {
      DliItemInfo info = this.ReadPlaylistInfo(playlist);
      while (this.reader.Read())
      {
        XmlNodeType nodeType = this.reader.NodeType;
        if (nodeType == XmlNodeType.Element)
        {
          if (!this.IsKnownElement(this.reader.Name))
            throw new XmlException(LocalizedText.StringTable.GetString(31728) + this.reader.Name);
          // The sub-item URL comes from an attribute whose name is taken from the string table,
          // not from UrlAttributeName.
          DliItem subItem = new DliItem(this.reader.GetAttribute(LocalizedText.StringTable.GetString(31718)));
          this.ReadItemAttributes(subItem, true);
          info.AddSubItem(subItem);
        }
        else if (nodeType == XmlNodeType.EndElement)
        {
          // SaveToXml closes playlists with a full end tag, which gives this check the EndElement
          // node it needs to stop.
          if (this.reader.Name == (string) PlaylistElementName)
            return;
          if (this.reader.Name != (string) ItemElementName)
            throw new XmlException(LocalizedText.StringTable.GetString(31782) + this.reader.Name);
        }
        else if (nodeType != XmlNodeType.Comment && nodeType != XmlNodeType.Whitespace)
          throw new XmlException(LocalizedText.StringTable.GetString(31832) + nodeType.ToString());
        System.Windows.Forms.Application.DoEvents();
      }
    }

    /// <summary>
    /// Fills the playlist item from its element's attributes and returns the info object that
    /// collects its sub-items. Count and format attributes that are missing or invalid become 0.
    /// They are parsed before the image load, so they survive an image failure. The output file
    /// value is used both as OutputFolder and as OutputFullFileName.
    /// </summary>
    private DliItemInfo ReadPlaylistInfo(DliItem item)
    {
      string title = this.reader.GetAttribute((string) TitleAttributeName);
      string imageFile = this.reader.GetAttribute((string) ImageAttributeName);
      string status = this.reader.GetAttribute((string) StatusAttributeName);
      string estimatedSize = this.reader.GetAttribute((string) EstimatedSizeAttributeName);
      string duration = this.reader.GetAttribute((string) DurationAttributeName);
      int videoCount = 0;
      int checkedVideoCount = 0;
      int defaultFormat = 0;
      string outputFile = this.reader.GetAttribute((string) OutputFileAttributeName);
      string selectedFormat = this.reader.GetAttribute((string) SelectedFormatAttributeName);
      string lastErrorMessage = this.reader.GetAttribute((string) LastErrorMessageAttributeName);
      ulong lastError = 0;
      try
      {
        ulong.TryParse(this.reader.GetAttribute((string) LastErrorAttributeName), out lastError);
        int.TryParse(this.reader.GetAttribute((string) VideoCountAttributeName), out videoCount);
        int.TryParse(this.reader.GetAttribute((string) CheckedVideoCountAttributeName), out checkedVideoCount);
        int.TryParse(this.reader.GetAttribute((string) DefaultFormatAttributeName), out defaultFormat);
        item.Image = Image.FromStream(new MemoryStream(File.ReadAllBytes(imageFile)));
      }
      catch (Exception)
      {
      }
      item.Kind = DliItem.ItemKind.Playlist;
      item.Title = title;
      item.VideoCount = videoCount;
      item.CheckedVideoCount = checkedVideoCount;
      item.Duration = duration;
      item.EstimatedSize = estimatedSize;
      item.SelectedFormat = selectedFormat;
      item.State = this.ParseState(this.reader.GetAttribute((string) StateAttributeName));
      item.Status = status;
      DliItemInfo info = new DliItemInfo();
      info.InfoDetectedSuccessfully = true;
      info.BelongsToPlaylist = false;
      info.ItemsReadyToDownload = true;
      info.OutputFolder = outputFile;
      info.OutputFullFileName = outputFile;
      info.LastErrorMessage = lastErrorMessage;
      info.LastError = lastError;
      info.DefaultFormatForPlaylist = defaultFormat;
      item.UserData = (object) info;
      return info;
    }

    /// <summary>
    /// Reads up to the closing tag whose name comes from the string table. It allows only item
    /// elements inside and does not pump messages.
    /// </summary>
    private void SkipPlaylistContent()
    {
      while (this.reader.Read())
      {
        XmlNodeType nodeType = this.reader.NodeType;
        if (nodeType == XmlNodeType.Element)
        {
          if (this.reader.Name != (string) ItemElementName)
            throw new XmlException(LocalizedText.StringTable.GetString(31878) + this.reader.Name);
        }
        else if (nodeType == XmlNodeType.EndElement)
        {
          if (this.reader.Name != (string) ItemElementName)
          {
            if (this.reader.Name != LocalizedText.StringTable.GetString(31944))
              throw new XmlException(LocalizedText.StringTable.GetString(31964) + this.reader.Name);
            return;
          }
        }
        else if (nodeType != XmlNodeType.Comment && nodeType != XmlNodeType.Whitespace)
          throw new XmlException(LocalizedText.StringTable.GetString(32030) + nodeType.ToString());
      }
    }

    /// <summary>
    /// Matches the exact, case-sensitive enum name. Null or any other text falls back to Ready, so
    /// "completed" in lower case becomes a URL-only entry on load.
    /// </summary>
    private DliItem.ItemState ParseState(string value)
    {
      if (DliItem.ItemState.Ready.ToString().Equals(value))
        return DliItem.ItemState.Ready;
      if (DliItem.ItemState.Completed.ToString().Equals(value))
        return DliItem.ItemState.Completed;
      if (DliItem.ItemState.Failed.ToString().Equals(value))
        return DliItem.ItemState.Failed;
      if (DliItem.ItemState.Cancelled.ToString().Equals(value))
        return DliItem.ItemState.Cancelled;
      return DliItem.ItemState.Ready;
    }

    private bool IsKnownElement(string name)
    {
      // The list is rebuilt on each call. The root element name is left out of it on purpose,
      // because ReadRootContent relies on that.
      List<string> names = new List<string>((IEnumerable<string>) new string[7]
      {
        (string) PlaylistElementName,
        (string) EntriesElementName,
        (string) InfoElementName,
        (string) SourceElementName,
        (string) SubItemElementName,
        (string) GroupElementName,
        (string) ItemElementName
      });
      return names.IndexOf(name) != -1;
    }

    /// <summary>
    /// The preset -1 does not survive, because int.TryParse writes 0 when parsing fails. Callers
    /// therefore see 0 for null, empty or non-numeric text.
    /// </summary>
    private void ParseInt(string value, out int result)
    {
      result = -1;
      try
      {
        int.TryParse(value, out result);
      }
      catch (Exception)
      {
        throw new XmlException(LocalizedText.StringTable.GetString(32076) + value);
      }
    }

    /// <summary>
    /// Empties the data folder first, so old thumbnails are removed before new ones are saved. If
    /// the folder cannot be created, the method logs the error and returns without writing.
    /// </summary>
    public void SaveToXml()
    {
      if (log.IsInfoEnabled)
        log.Info(LocalizedText.StringTable.GetString(32114));
      FileUtils.EmptyDirectory(this.dataFolder, null);
      try
      {
        Directory.CreateDirectory(this.dataFolder);
      }
      catch (Exception)
      {
        if (log.IsErrorEnabled)
          log.Error(LocalizedText.StringTable.GetString(32132) + this.dataFolder);
        return;
      }
      try
      {
        // With a null encoding, XmlTextWriter writes UTF-8 and leaves the encoding attribute out
        // of the declaration.
        using (XmlTextWriter writer = new XmlTextWriter(this.dataFile, (Encoding) null))
        {
          writer.WriteStartDocument();
          writer.WriteStartElement((string) RootElementName);
          // The loader does not read the version attribute back.
          writer.WriteAttributeString((string) VersionAttributeName, (string) FormatVersion);
          foreach (DliItem item in this.Items)
          {
            // WriteItemStart returns false when it wrote no start tag. In that case the end tag
            // and sub-items are skipped, so the elements stay balanced.
            if (this.WriteItemStart(writer, item))
            {
              this.WriteSubItems(writer, item);
              // A full end tag is written even for an empty element, so the loader sees an
              // EndElement node for every item and playlist.
              writer.WriteFullEndElement();
            }
          }
          // With 5 view items and the current item at index 3, indexes 2, 1 and 0 are written, in
          // that order. With no current item it starts at index 4. If the current item is not in
          // the view, IndexOf gives -1, start becomes -2, and nothing is written.
          int start = this.GetCurrentItem() != null ? this.viewItems.IndexOf(this.GetCurrentItem()) - 1 : this.viewItems.Count - 1;
          for (int index = start; index >= 0; --index)
          {
            DliItem viewItem = this.viewItems[index];
            // View entries already in Items were written in the first pass, so they are skipped
            // here to avoid duplicates.
            if (this.Items.Count <= 0 || this.Items.IndexOf(viewItem) < 0)
            {
              if (this.WriteItemStart(writer, viewItem))
              {
                this.WriteSubItems(writer, viewItem);
                writer.WriteFullEndElement();
              }
            }
          }
          writer.WriteFullEndElement();
          writer.Flush();
        }
      }
      catch (Exception ex)
      {
        // Write errors are logged and not rethrown. The completion message below is logged either
        // way.
        if (log.IsErrorEnabled)
          log.Error(LocalizedText.StringTable.GetString(32164) + ex.Message);
      }
      if (log.IsInfoEnabled)
        log.Info(LocalizedText.StringTable.GetString(32224));
    }

    private void WriteSubItems(XmlTextWriter writer, DliItem item)
    {
      DliItemInfo info;
      // Writes nothing unless the item is a multi-item with info and a non-null sub-item list.
      if (!DownloadItemHelper.TryGetItemInfo(item, out info) || !item.IsMultiItem || info.SubItems == null)
        return;
      foreach (DliItem subItem in info.SubItems)
      {
        DliItemInfo subInfo;
        // A sub-item still opening is stored as Cancelled, with empty fields and the current time
        // formatted into its status.
        if (subItem.State == DliItem.ItemState.Opening)
        {
          writer.WriteStartElement((string) ItemElementName);
          writer.WriteAttributeString((string) KindAttributeName, LocalizedText.StringTable.GetString(32242));
          writer.WriteAttributeString((string) StateAttributeName, DliItem.ItemState.Cancelled.ToString());
          writer.WriteAttributeString((string) UrlAttributeName, subItem.Url);
          writer.WriteAttributeString((string) TitleAttributeName, subItem.Title);
          writer.WriteAttributeString((string) DurationAttributeName, string.Empty);
          writer.WriteAttributeString((string) SelectedFormatAttributeName, string.Empty);
          writer.WriteAttributeString((string) ImageAttributeName, string.Empty);
          writer.WriteAttributeString((string) StatusAttributeName, DateTime.Now.ToString(LocalizedText.StringTable.GetString(32248)));
          writer.WriteAttributeString((string) OutputFileAttributeName, string.Empty);
          writer.WriteEndElement();
        }
        else if (DownloadItemHelper.TryGetItemInfo(subItem, out subInfo))
        {
          writer.WriteStartElement((string) ItemElementName);
          writer.WriteAttributeString((string) StateAttributeName, subItem.State.ToString());
          writer.WriteAttributeString((string) UrlAttributeName, subItem.Url);
          writer.WriteAttributeString((string) TitleAttributeName, subItem.Title);
          writer.WriteAttributeString((string) DurationAttributeName, subItem.Duration);
          writer.WriteAttributeString((string) SelectedFormatAttributeName, subItem.SelectedFormat);
          writer.WriteAttributeString((string) EstimatedSizeAttributeName, subItem.EstimatedSize);
          string fileName = string.Format(LocalizedText.StringTable.GetString(32276), (object) FileUtils.MakeSafeName(subItem.Title), (object) LocalizedText.StringTable.GetString(32292));
          string path = Path.Combine(this.dataFolder, fileName);
          string imagePath = FileUtils.AppendIndexToFileName(path);
          try
          {
            // A null image or a failed save leaves the image attribute empty. On load, that empty
            // path makes the image read fail silently.
            subItem.Image.Save(imagePath);
            writer.WriteAttributeString((string) ImageAttributeName, imagePath);
          }
          catch (Exception)
          {
            writer.WriteAttributeString((string) ImageAttributeName, string.Empty);
          }
          // Writes one of two string-table values for the checked flag. ReadItemAttributes treats
          // only the value 1 as checked.
          writer.WriteAttributeString((string) CheckedAttributeName, subItem.Checked ? LocalizedText.StringTable.GetString(32310) : LocalizedText.StringTable.GetString(32304));
          writer.WriteAttributeString((string) StatusAttributeName, subItem.Status);
          writer.WriteAttributeString((string) OutputFileAttributeName, subInfo.OutputFullFileName);
          // The error code and message are written only for Failed sub-items. For other states the
          // loader finds neither and uses 0 and null.
          if (subItem.State == DliItem.ItemState.Failed)
          {
            writer.WriteAttributeString((string) LastErrorAttributeName, subInfo.LastError.ToString());
            writer.WriteAttributeString((string) LastErrorMessageAttributeName, subInfo.LastErrorMessage);
          }
          writer.WriteEndElement();
        }
      }
    }

    /// <summary>
    /// Opens an element for an item and writes its attributes. It returns false, writing nothing,
    /// when a non-opening item has no info. An item still opening is written as Ready with empty
    /// image, status and output, so on load only its URL goes to itemUrls.
    /// </summary>
    private bool WriteItemStart(XmlTextWriter writer, DliItem item)
    {
      if (item.State == DliItem.ItemState.Opening)
      {
        writer.WriteStartElement((string) ItemElementName);
        writer.WriteAttributeString((string) KindAttributeName, LocalizedText.StringTable.GetString(32316));
        writer.WriteAttributeString((string) StateAttributeName, DliItem.ItemState.Ready.ToString());
        writer.WriteAttributeString((string) UrlAttributeName, item.Url);
        writer.WriteAttributeString((string) TitleAttributeName, item.Title);
        writer.WriteAttributeString((string) DurationAttributeName, item.Duration);
        writer.WriteAttributeString((string) SelectedFormatAttributeName, item.SelectedFormat);
        writer.WriteAttributeString((string) ImageAttributeName, string.Empty);
        writer.WriteAttributeString((string) StatusAttributeName, string.Empty);
        writer.WriteAttributeString((string) OutputFileAttributeName, string.Empty);
        return true;
      }
      DliItemInfo info;
      if (!DownloadItemHelper.TryGetItemInfo(item, out info))
        return false;
      // Multi-items become playlist elements with a kind value of their own. ReadItem reads that
      // kind to choose between the single-item and playlist paths.
      writer.WriteStartElement(item.IsMultiItem ? (string) PlaylistElementName : (string) ItemElementName);
      writer.WriteAttributeString((string) KindAttributeName, item.IsMultiItem ? LocalizedText.StringTable.GetString(32328) : LocalizedText.StringTable.GetString(32322));
      writer.WriteAttributeString((string) StateAttributeName, item.State.ToString());
      writer.WriteAttributeString((string) UrlAttributeName, item.Url);
      writer.WriteAttributeString((string) TitleAttributeName, item.Title);
      writer.WriteAttributeString((string) EstimatedSizeAttributeName, item.EstimatedSize);
      if (item.IsMultiItem)
      {
        writer.WriteAttributeString((string) VideoCountAttributeName, item.VideoCount.ToString());
        // The checked count is taken from the info's CheckedSubItems, not from the item's
        // CheckedVideoCount.
        writer.WriteAttributeString((string) CheckedVideoCountAttributeName, info.CheckedSubItems.Count.ToString());
        writer.WriteAttributeString((string) DurationAttributeName, item.Duration);
        writer.WriteAttributeString((string) DefaultFormatAttributeName, info.DefaultFormatForPlaylist.ToString());
      }
      else
      {
        writer.WriteAttributeString((string) DurationAttributeName, item.Duration);
        writer.WriteAttributeString((string) SelectedFormatAttributeName, item.SelectedFormat);
      }
      try
      {
        string fileName = string.Format(LocalizedText.StringTable.GetString(32334), (object) FileUtils.MakeSafeName(item.Title), (object) LocalizedText.StringTable.GetString(32350));
        string path = Path.Combine(this.dataFolder, fileName);
        string imagePath = FileUtils.AppendIndexToFileName(path);
        // Thumbnails are saved into the data folder under a file name built from the title, so
        // EmptyDataFolder and the next save remove them.
        item.Image.Save(imagePath);
        writer.WriteAttributeString((string) ImageAttributeName, imagePath);
      }
      catch (Exception)
      {
        writer.WriteAttributeString((string) ImageAttributeName, string.Empty);
      }
      writer.WriteAttributeString((string) StatusAttributeName, item.Status);
      writer.WriteAttributeString((string) OutputFileAttributeName, info.OutputFullFileName);
      // The error code and message are written only for Failed items, which matches what the
      // loader reads back.
      if (item.State == DliItem.ItemState.Failed)
      {
        writer.WriteAttributeString((string) LastErrorAttributeName, info.LastError.ToString());
        writer.WriteAttributeString((string) LastErrorMessageAttributeName, info.LastErrorMessage);
      }
      return true;
    }

    /// <summary>
    /// Resolves every element and attribute name, the folder name and the format version from the
    /// string table once. This runs before any instance code uses them.
    /// </summary>
    static DliController()
    {
      RootElementName = (object) LocalizedText.StringTable.GetString(32362);
      VersionAttributeName = (object) LocalizedText.StringTable.GetString(32380);
      ItemElementName = (object) LocalizedText.StringTable.GetString(32398);
      PlaylistElementName = (object) LocalizedText.StringTable.GetString(32412);
      EntriesElementName = (object) LocalizedText.StringTable.GetString(32432);
      InfoElementName = (object) LocalizedText.StringTable.GetString(32458);
      SourceElementName = (object) LocalizedText.StringTable.GetString(32488);
      SubItemElementName = (object) LocalizedText.StringTable.GetString(32514);
      GroupElementName = (object) LocalizedText.StringTable.GetString(32530);
      ItemNameAttributeName = (object) LocalizedText.StringTable.GetString(32552);
      VideoCountAttributeName = (object) LocalizedText.StringTable.GetString(32568);
      CheckedVideoCountAttributeName = (object) LocalizedText.StringTable.GetString(32606);
      EstimatedSizeAttributeName = (object) LocalizedText.StringTable.GetString(32646);
      DefaultFormatAttributeName = (object) LocalizedText.StringTable.GetString(32676);
      KindAttributeName = (object) LocalizedText.StringTable.GetString(32732);
      StateAttributeName = (object) LocalizedText.StringTable.GetString(32744);
      StatusAttributeName = (object) LocalizedText.StringTable.GetString(32758);
      UrlAttributeName = (object) LocalizedText.StringTable.GetString(32774);
      TitleAttributeName = (object) LocalizedText.StringTable.GetString(32784);
      DurationAttributeName = (object) LocalizedText.StringTable.GetString(32798);
      SelectedFormatAttributeName = (object) LocalizedText.StringTable.GetString(32818);
      ImageAttributeName = (object) LocalizedText.StringTable.GetString(32834);
      OutputFileAttributeName = (object) LocalizedText.StringTable.GetString(32856);
      CheckedAttributeName = (object) LocalizedText.StringTable.GetString(32880);
      LastErrorAttributeName = (object) LocalizedText.StringTable.GetString(32898);
      LastErrorMessageAttributeName = (object) LocalizedText.StringTable.GetString(32920);
      DataFolderName = (object) LocalizedText.StringTable.GetString(32948);
      FormatVersion = (object) LocalizedText.StringTable.GetString(32966);
    }
  }
}
