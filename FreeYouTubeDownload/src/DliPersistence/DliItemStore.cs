/*
 * Restores and saves a download session as an XML file in a data folder under a given base folder.
 * TraceLoad runs Load, which streams the file through one shared XmlTextReader: finished items
 * (Completed, Cancelled, Failed) become DliItem objects in Items, and items still in the Ready
 * state only contribute their URL to a list. Save2 writes the restored Items first, then items
 * taken from the view collection passed to the constructor, storing thumbnails as image files next
 * to the XML. SaveItem and SaveItemAdditionalData cooperate, with the caller closing each element
 * they open. Loading must run before the URL accessors are used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using AlnoZa.AppFx;
using AlnoZa.Controls;
using AlnoZa.Utils;

namespace DliPersistence
{
    /// <summary>
    /// Loads and saves one session file; a store is tied to one view collection and one base folder
    /// for its whole life.
    /// </summary>
    internal class DliItemStore
    {
        /// <summary>
        /// Element and attribute names shared by the reader and the writer; both sides must use the
        /// same objects, or saved files cannot be read back.
        /// </summary>
        public static readonly object RootElement = StringResources.Strings.YT0hXkr53(23434);
        public static readonly object VersionAttribute = StringResources.Strings.YT0hXkr53(23452);
        public static readonly object ItemElement = StringResources.Strings.YT0hXkr53(23470);
        public static readonly object PlaylistElement = StringResources.Strings.YT0hXkr53(23484);
        public static readonly object SettingsElement = StringResources.Strings.YT0hXkr53(23504);
        public static readonly object ListElement = StringResources.Strings.YT0hXkr53(23530);
        public static readonly object InfoElement = StringResources.Strings.YT0hXkr53(23560);
        public static readonly object HeaderElement = StringResources.Strings.YT0hXkr53(23586);
        public static readonly object FooterElement = StringResources.Strings.YT0hXkr53(23602);
        public static readonly object PlaceholderName = StringResources.Strings.YT0hXkr53(23624);
        public static readonly object VideoCountAttribute = StringResources.Strings.YT0hXkr53(23640);
        public static readonly object CheckedCountAttribute = StringResources.Strings.YT0hXkr53(23678);
        public static readonly object EstimatedSizeAttribute = StringResources.Strings.YT0hXkr53(23718);
        public static readonly object DefaultFormatAttribute = StringResources.Strings.YT0hXkr53(23748);
        public static readonly object KindAttribute = StringResources.Strings.YT0hXkr53(23804);
        public static readonly object StateAttribute = StringResources.Strings.YT0hXkr53(23816);
        public static readonly object StatusAttribute = StringResources.Strings.YT0hXkr53(23830);
        public static readonly object UrlAttribute = StringResources.Strings.YT0hXkr53(23846);
        public static readonly object TitleAttribute = StringResources.Strings.YT0hXkr53(23856);
        public static readonly object DurationAttribute = StringResources.Strings.YT0hXkr53(23870);
        public static readonly object SelectedFormatAttribute = StringResources.Strings.YT0hXkr53(23890);
        public static readonly object ImageFileAttribute = StringResources.Strings.YT0hXkr53(23906);
        public static readonly object OutputPathAttribute = StringResources.Strings.YT0hXkr53(23928);
        public static readonly object CheckedAttribute = StringResources.Strings.YT0hXkr53(23952);
        public static readonly object ErrorCodeAttribute = StringResources.Strings.YT0hXkr53(23970);
        public static readonly object ErrorMessageAttribute = StringResources.Strings.YT0hXkr53(23992);

        /// <summary>
        /// Finished items restored from the session file by Load; Save2 writes these before any
        /// item taken from the view collection.
        /// </summary>
        public List<DliItem> Items = new List<DliItem>();

        /// <summary>
        /// Shared by all instances and created by the first constructor call, so every method here
        /// assumes at least one store has been constructed.
        /// </summary>
        private static ILogWriter _Logger;
        private static readonly string _DataFolderName = StringResources.Strings.YT0hXkr53(24020);
        private static readonly string _VersionValue = StringResources.Strings.YT0hXkr53(24038);

        private string _DataFolder;
        private string _SessionFilePath;
        /// <summary>
        /// Shared cursor used by every Read* method; each helper reads from wherever the previous
        /// one stopped, so their call order matters.
        /// </summary>
        private XmlTextReader _Reader;
        /// <summary>
        /// URLs of items saved in the Ready state. The list exists only after Load has run.
        /// </summary>
        private List<string> _Urls;
        /// <summary>
        /// The live view collection; Save2 indexes into it to write items that are not in Items.
        /// </summary>
        private DliView.DliItemCollection _Items;
        /// <summary>
        /// Boundary for Save2: only view items before this one are written. When null, the whole
        /// view collection is walked.
        /// </summary>
        private DliItem _SelectedItem;

        /// <summary>
        /// The data folder and session file path are only computed here; neither is created until
        /// Save2 runs.
        /// </summary>
        public DliItemStore(DliView.DliItemCollection items, string baseFolder)
        {
            if (_Logger == null)
                _Logger = (ILogWriter)Logger.GetLogger(typeof(DliItemStore).Name);

            _Items = items;
            _DataFolder = Path.Combine(baseFolder, _DataFolderName);
            // The session file name is the data folder name plus a fixed suffix, so the file sits
            // inside a folder of the same name.
            _SessionFilePath = Path.Combine(_DataFolder, _DataFolderName + StringResources.Strings.YT0hXkr53(21956));
        }

        public DliItem GetSelectedItem()
        {
            return _SelectedItem;
        }

        public void SetSelectedItem(DliItem item)
        {
            _SelectedItem = item;
        }

        /// <summary>
        /// Read-only wrapper over the live list. It throws if called before Load has created the
        /// list.
        /// </summary>
        public IList<string> GetUrls()
        {
            return _Urls.AsReadOnly();
        }

        /// <summary>
        /// Joins the collected URLs with a separator placed only between entries. For ["a","b"] the
        /// result is "a", then separator plus "b". It returns null when there are no URLs.
        /// </summary>
        public string JoinUrls()
        {
            string result = null;

            foreach (string url in _Urls)
            {
                // The check is on the text built so far, not on the index. A leading empty URL
                // therefore gets no separator after it.
                if (!string.IsNullOrEmpty(result))
                    result += StringResources.Strings.YT0hXkr53(21968);

                result += url;
            }

            return result;
        }

        /// <summary>
        /// Clearing the selection too means the next Save2 walks the whole view collection.
        /// </summary>
        public void ResetItems()
        {
            Items.Clear();
            SetSelectedItem(null);
        }

        /// <summary>
        /// Public entry point for loading; wraps Load in debug log lines.
        /// </summary>
        public void TraceLoad()
        {
            if (_Logger.IsDebugEnabled)
                _Logger.Debug(StringResources.Strings.YT0hXkr53(21976));

            Load();

            if (_Logger.IsDebugEnabled)
                _Logger.Debug(StringResources.Strings.YT0hXkr53(21994));
        }

        /// <summary>
        /// Parses the session file into Items and the URL list. Any XmlException or other exception
        /// while parsing is logged and leaves Items empty.
        /// </summary>
        private void Load()
        {
            try
            {
                _Reader = new XmlTextReader(_SessionFilePath);
                // Set before the first Read so that a document containing a DTD raises
                // XmlException instead of being processed.
                _Reader.DtdProcessing = DtdProcessing.Prohibit;
            }
            catch (Exception e)
            {
                if (_Logger.IsErrorEnabled)
                    _Logger.Error(string.Format(StringResources.Strings.YT0hXkr53(22012), e.Message));
            }

            try
            {
                try
                {
                    // A new URL list is made on every load, so URLs from an earlier load do not
                    // carry over.
                    _Urls = new List<string>();
                    Items.Clear();
                    ReadDeclaration();
                    // The expected order is declaration, then the root element, then its children;
                    // each step throws XmlException if the node found is wrong.
                    ReadStartElement((string)RootElement);
                    ReadElements();
                }
                catch (XmlException e)
                {
                    if (_Logger.IsErrorEnabled)
                        _Logger.Error(string.Format(StringResources.Strings.YT0hXkr53(22170), e.Message));
                    // Dropping Items on a parse error avoids a half-restored list. URLs collected
                    // before the error stay in _Urls.
                    Items.Clear();
                }
                catch
                {
                    if (_Logger.IsErrorEnabled)
                        _Logger.Error(StringResources.Strings.YT0hXkr53(22328));
                    Items.Clear();
                }
            }
            finally
            {
                // The reader is closed whether parsing succeeded or not, so the file is released
                // after every load.
                _Reader.Close();
            }
        }

        /// <summary>
        /// The first node must be the XML declaration. A file without one is rejected even if the
        /// rest is well formed.
        /// </summary>
        private void ReadDeclaration()
        {
            _Reader.Read();

            if (_Reader.NodeType != XmlNodeType.XmlDeclaration)
                throw new XmlException(StringResources.Strings.YT0hXkr53(22410));
        }

        /// <summary>
        /// Advances one node and requires a start element with the given name. Leading whitespace
        /// or comments before the root would fail this check.
        /// </summary>
        private void ReadStartElement(string name)
        {
            _Reader.Read();

            if (!_Reader.IsStartElement(name))
                throw new XmlException(StringResources.Strings.YT0hXkr53(22472) + name);
        }

        /// <summary>
        /// Walks the rest of the document. Each known start element is treated as an item whose
        /// kind comes from its kind attribute. Known end elements are ignored, and an unknown end
        /// element is accepted only if it is the root.
        /// </summary>
        private void ReadElements()
        {
            bool rootClosed = false;

            while (_Reader.Read())
            {
                XmlNodeType nodeType = _Reader.NodeType;

                if (nodeType == XmlNodeType.Element)
                {
                    // Any start element outside the known list aborts the whole load with
                    // XmlException.
                    if (!IsKnownElement(_Reader.Name))
                        throw new XmlException(StringResources.Strings.YT0hXkr53(22542) + _Reader.Name);

                    int kind;
                    // A missing or non-numeric kind attribute yields 0, because int.TryParse
                    // writes 0 on failure. Such an element is then treated as a single video.
                    ParseInt(_Reader.GetAttribute((string)KindAttribute), out kind);
                    ReadItem(kind);
                }
                else if (nodeType == XmlNodeType.EndElement)
                {
                    // End tags of known elements (such as an item's closing tag) just pass; only
                    // the root's end tag sets the flag.
                    if (!IsKnownElement(_Reader.Name))
                    {
                        if (!_Reader.Name.Equals((string)RootElement))
                            throw new XmlException(StringResources.Strings.YT0hXkr53(22596) + _Reader.Name);

                        rootClosed = true;
                    }
                }
                else if (nodeType != XmlNodeType.Comment && nodeType != XmlNodeType.Whitespace)
                {
                    // Text, CDATA and other node types are not allowed between items.
                    throw new XmlException(StringResources.Strings.YT0hXkr53(22646) + nodeType.ToString());
                }

                // Pumps the Windows message loop after every node so the UI stays responsive
                // during a long load; it also lets UI event handlers run in the middle of parsing.
                Application.DoEvents();
            }

            // A file cut off before the root's end tag is rejected, and Load then clears Items.
            if (!rootClosed)
                throw new XmlException(StringResources.Strings.YT0hXkr53(22692));
        }

        /// <summary>
        /// Sorts one start element by its state attribute: Ready entries only yield a URL, while
        /// finished entries become DliItem objects. Kind 0 reads single-video attributes and kind 1
        /// reads a playlist with its children; any other kind keeps only the URL and state.
        /// </summary>
        private void ReadItem(int kind)
        {
            DliItem.ItemState state = ParseState(_Reader.GetAttribute((string)StateAttribute));

            // ParseState maps a missing or unknown state to Ready, so such entries are reloaded as
            // URLs to open again.
            if (state == DliItem.ItemState.Ready)
            {
                _Urls.Add(_Reader.GetAttribute((string)UrlAttribute));

                // A Ready playlist still has child elements in the file; they are skipped so that
                // ReadElements does not see them as top-level items.
                if (kind > 0)
                    SkipPlaylistItems();

                return;
            }

            if (state != DliItem.ItemState.Completed && state != DliItem.ItemState.Cancelled && state != DliItem.ItemState.Failed)
                return;

            DliItem item = new DliItem(_Reader.GetAttribute((string)UrlAttribute));
            item.State = state;

            // Item kind values written by SaveItem are read back here; a playlist must be kind 1
            // for its children to be consumed.
            if (kind == 0)
                ReadItemAttributes(item, false);
            else if (kind == 1)
                ReadPlaylist(item);

            Items.Add(item);
        }

        /// <summary>
        /// Copies saved attributes onto a DliItem and attaches a new AdditionalInfo holding output
        /// path and error data. For playlist children it also restores the checked flag and the
        /// child's own state.
        /// </summary>
        private void ReadItemAttributes(DliItem item, bool isPlaylistChild)
        {
            string title = _Reader.GetAttribute((string)TitleAttribute);
            string duration = _Reader.GetAttribute((string)DurationAttribute);
            string selectedFormat = _Reader.GetAttribute((string)SelectedFormatAttribute);
            string imageFile = _Reader.GetAttribute((string)ImageFileAttribute);
            string status = _Reader.GetAttribute((string)StatusAttribute);
            string outputPath = _Reader.GetAttribute((string)OutputPathAttribute);
            string errorMessage = _Reader.GetAttribute((string)ErrorMessageAttribute);
            string estimatedSize = _Reader.GetAttribute((string)EstimatedSizeAttribute);
            ulong errorCode = 0;

            item.Title = title;
            item.Duration = duration;
            item.SelectedFormat = selectedFormat;
            item.EstimatedSize = estimatedSize;

            // The error code is parsed before the image is loaded, so a missing or unreadable
            // thumbnail does not lose it. A missing image attribute makes ReadAllBytes throw,
            // which is swallowed, leaving Image unset.
            try
            {
                ulong.TryParse(_Reader.GetAttribute((string)ErrorCodeAttribute), out errorCode);
                item.Image = Image.FromStream(new MemoryStream(File.ReadAllBytes(imageFile)));
            }
            catch (Exception)
            {
            }

            FreeAllDownload.AdditionalInfo info = new FreeAllDownload.AdditionalInfo();
            info.IsPlaylist = false;
            info.OutputPath = outputPath;

            // Top-level items keep the state set by ReadItem; only children read their own state,
            // because their parent's state was already used to pick the branch.
            if (isPlaylistChild)
            {
                int checkedValue;
                ParseInt(_Reader.GetAttribute((string)CheckedAttribute), out checkedValue);
                // The checked flag is stored as a number; only 1 counts as checked, so a missing
                // value (parsed as 0) means unchecked.
                item.Checked = checkedValue == 1;
                item.State = ParseState(_Reader.GetAttribute((string)StateAttribute));
            }

            item.Status = status;
            info.ErrorCode = errorCode;
            info.ErrorMessage = errorMessage;
            item.UserData = info;
        }

        /// <summary>
        /// Builds the playlist from its own attributes, then reads child elements until the
        /// playlist's end tag. Every child is added to the playlist's AdditionalInfo whatever its
        /// state.
        /// </summary>
        private void ReadPlaylist(DliItem playlist)
        {
            FreeAllDownload.AdditionalInfo info = ReadPlaylistAttributes(playlist);

            while (_Reader.Read())
            {
                XmlNodeType nodeType = _Reader.NodeType;

                if (nodeType == XmlNodeType.Element)
                {
                    if (!IsKnownElement(_Reader.Name))
                        throw new XmlException(StringResources.Strings.YT0hXkr53(22800) + _Reader.Name);

                    // The child's URL is read from a different attribute name than the top-level
                    // URL attribute.
                    DliItem child = new DliItem(_Reader.GetAttribute(StringResources.Strings.YT0hXkr53(22790)));
                    ReadItemAttributes(child, true);
                    info.AddItem(child);
                }
                else if (nodeType == XmlNodeType.EndElement)
                {
                    // Reaching the playlist's end tag ends the child loop and returns control to
                    // ReadElements at the next sibling.
                    if (_Reader.Name == (string)PlaylistElement)
                        return;

                    // Inside a playlist, the only other end tag allowed is a child item's.
                    if (_Reader.Name != (string)ItemElement)
                        throw new XmlException(StringResources.Strings.YT0hXkr53(22854) + _Reader.Name);
                }
                else if (nodeType != XmlNodeType.Comment && nodeType != XmlNodeType.Whitespace)
                {
                    throw new XmlException(StringResources.Strings.YT0hXkr53(22904) + nodeType.ToString());
                }

                Application.DoEvents();
            }
        }

        /// <summary>
        /// Reads the playlist-level attributes into the DliItem and builds its AdditionalInfo,
        /// which is returned so ReadPlaylist can add children to it.
        /// </summary>
        private FreeAllDownload.AdditionalInfo ReadPlaylistAttributes(DliItem playlist)
        {
            string title = _Reader.GetAttribute((string)TitleAttribute);
            string imageFile = _Reader.GetAttribute((string)ImageFileAttribute);
            string status = _Reader.GetAttribute((string)StatusAttribute);
            string estimatedSize = _Reader.GetAttribute((string)EstimatedSizeAttribute);
            string duration = _Reader.GetAttribute((string)DurationAttribute);
            int videoCount = 0;
            int checkedCount = 0;
            int defaultFormat = 0;
            string outputPath = _Reader.GetAttribute((string)OutputPathAttribute);
            string selectedFormat = _Reader.GetAttribute((string)SelectedFormatAttribute);
            string errorMessage = _Reader.GetAttribute((string)ErrorMessageAttribute);
            ulong errorCode = 0;

            // Counts and the default format are parsed before the thumbnail load, so a failed
            // image read only leaves the image unset. Values that fail to parse stay 0.
            try
            {
                ulong.TryParse(_Reader.GetAttribute((string)ErrorCodeAttribute), out errorCode);
                int.TryParse(_Reader.GetAttribute((string)VideoCountAttribute), out videoCount);
                int.TryParse(_Reader.GetAttribute((string)CheckedCountAttribute), out checkedCount);
                int.TryParse(_Reader.GetAttribute((string)DefaultFormatAttribute), out defaultFormat);
                playlist.Image = Image.FromStream(new MemoryStream(File.ReadAllBytes(imageFile)));
            }
            catch (Exception)
            {
            }

            playlist.Kind = DliItem.ItemKind.Playlist;
            playlist.Title = title;
            playlist.VideoCount = videoCount;
            playlist.CheckedVideoCount = checkedCount;
            playlist.Duration = duration;
            playlist.EstimatedSize = estimatedSize;
            playlist.SelectedFormat = selectedFormat;
            playlist.State = ParseState(_Reader.GetAttribute((string)StateAttribute));
            playlist.Status = status;

            FreeAllDownload.AdditionalInfo info = new FreeAllDownload.AdditionalInfo();
            info.IsPlaylist = true;
            // Restored playlists are marked as already having their item list, since the children
            // come straight from the file.
            info.ItemsReadyToDownload = true;
            info.OutputFolder = outputPath;
            info.OutputPath = outputPath;
            info.ErrorMessage = errorMessage;
            info.ErrorCode = errorCode;
            info.DefaultFormatForPlaylist = defaultFormat;
            playlist.UserData = info;

            return info;
        }

        /// <summary>
        /// Consumes the child elements of a Ready playlist without building items. It returns at an
        /// end tag with a fixed name and throws on any other structure.
        /// </summary>
        private void SkipPlaylistItems()
        {
            while (_Reader.Read())
            {
                XmlNodeType nodeType = _Reader.NodeType;

                if (nodeType == XmlNodeType.Element)
                {
                    // Only item elements may appear as children here.
                    if (_Reader.Name != (string)ItemElement)
                        throw new XmlException(StringResources.Strings.YT0hXkr53(22950) + _Reader.Name);
                }
                else if (nodeType == XmlNodeType.EndElement)
                {
                    if (_Reader.Name != (string)ItemElement)
                    {
                        // The end tag that stops the skip is matched by a literal name, not by one
                        // of the shared name fields.
                        if (_Reader.Name == StringResources.Strings.YT0hXkr53(23016))
                            return;

                        throw new XmlException(StringResources.Strings.YT0hXkr53(23036) + _Reader.Name);
                    }
                }
                else if (nodeType != XmlNodeType.Comment && nodeType != XmlNodeType.Whitespace)
                {
                    throw new XmlException(StringResources.Strings.YT0hXkr53(23102) + nodeType.ToString());
                }
            }
        }

        /// <summary>
        /// Compares exact, case-sensitive enum names. For example, "Failed" maps to Failed, while
        /// "failed", null or any other text maps to Ready.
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

        /// <summary>
        /// Builds the list on every call; the root element is not in it, which lets ReadElements
        /// tell the root's end tag apart from item end tags.
        /// </summary>
        private bool IsKnownElement(string name)
        {
            string[] knownElements = new string[]
            {
                (string)PlaylistElement,
                (string)SettingsElement,
                (string)ListElement,
                (string)InfoElement,
                (string)HeaderElement,
                (string)FooterElement,
                (string)ItemElement
            };

            List<string> list = new List<string>(knownElements);
            return list.IndexOf(name) != -1;
        }

        /// <summary>
        /// Sets result to -1 first, but int.TryParse overwrites it with 0 on failure. A missing
        /// attribute therefore gives 0, not -1.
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
                throw new XmlException(StringResources.Strings.YT0hXkr53(23148) + value);
            }
        }

        /// <summary>
        /// Rewrites the whole session: it empties and recreates the data folder, then writes the
        /// root with a version attribute. Restored Items come first, then earlier view items in
        /// reverse order. Errors while writing are logged, not rethrown.
        /// </summary>
        public void Save2()
        {
            if (_Logger.IsInfoEnabled)
                _Logger.Info(StringResources.Strings.YT0hXkr53(23186));

            // The folder is emptied before new thumbnails are written into it, so images from the
            // previous save are not mixed with this one.
            FileUtils.EmptyDirectory(_DataFolder, null);

            try
            {
                Directory.CreateDirectory(_DataFolder);
            }
            catch (Exception)
            {
                if (_Logger.IsErrorEnabled)
                    _Logger.Error(StringResources.Strings.YT0hXkr53(23204) + _DataFolder);
                return;
            }

            try
            {
                // The null encoding argument makes XmlTextWriter use UTF-8. The using block closes
                // the file even when writing throws.
                using (XmlTextWriter xmlWriter = new XmlTextWriter(_SessionFilePath, null))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement((string)RootElement);
                    xmlWriter.WriteAttributeString((string)VersionAttribute, _VersionValue);

                    // SaveItem leaves its element open when it returns true; the children are
                    // written and the element is closed here. When it returns false, nothing was
                    // written and nothing must be closed.
                    foreach (DliItem item in Items)
                    {
                        if (SaveItem(xmlWriter, item))
                        {
                            SaveItemAdditionalData(xmlWriter, item);
                            xmlWriter.WriteFullEndElement();
                        }
                    }

                    // Starts just before the selected item, or at the last view item when none is
                    // selected. Example: 5 view items with the selection at index 3 gives a start
                    // of 2, so indices 2, 1, 0 are written. A selection missing from the view
                    // gives -2 and writes nothing.
                    int begindex = GetSelectedItem() != null ? _Items.IndexOf(GetSelectedItem()) - 1 : _Items.Count - 1;

                    for (int i = begindex; i >= 0; i--)
                    {
                        DliItem item = _Items[i];

                        // Skips view items already written from Items, so an item present in both
                        // lists appears only once.
                        if (Items.Count <= 0 || Items.IndexOf(item) < 0)
                        {
                            if (SaveItem(xmlWriter, item))
                            {
                                SaveItemAdditionalData(xmlWriter, item);
                                xmlWriter.WriteFullEndElement();
                            }
                        }
                    }

                    // Closes the root with an explicit end tag, which ReadElements requires to
                    // accept the file.
                    xmlWriter.WriteFullEndElement();
                    xmlWriter.Flush();
                }
            }
            catch (Exception e)
            {
                if (_Logger.IsErrorEnabled)
                    _Logger.Error(StringResources.Strings.YT0hXkr53(23236) + e.Message);
            }

            if (_Logger.IsInfoEnabled)
                _Logger.Info(StringResources.Strings.YT0hXkr53(23296));
        }

        /// <summary>
        /// Writes the children of a playlist item inside the element SaveItem opened. Non-playlists
        /// and playlists without an item list write nothing.
        /// </summary>
        private void SaveItemAdditionalData(XmlTextWriter xmlWriter, DliItem item)
        {
            FreeAllDownload.AdditionalInfo info;

            if (!FreeAllDownload.DownloadHelper.GetItemInfo(item, out info))
                return;

            // Returns early if the item has no item info, is not a playlist, or has no child list.
            if (!info.IsPlaylist || info.Items == null)
                return;

            foreach (DliItem merged in info.Items)
            {
                FreeAllDownload.AdditionalInfo mergedInfo;

                // A child still opening is saved as Cancelled with empty details, so on reload it
                // becomes a finished entry rather than a URL to reopen.
                if (merged.State == DliItem.ItemState.Opening)
                {
                    xmlWriter.WriteStartElement((string)ItemElement);

                    xmlWriter.WriteAttributeString((string)KindAttribute, StringResources.Strings.YT0hXkr53(23314));
                    xmlWriter.WriteAttributeString((string)StateAttribute, DliItem.ItemState.Cancelled.ToString());

                    xmlWriter.WriteAttributeString((string)UrlAttribute, merged.Url);
                    xmlWriter.WriteAttributeString((string)TitleAttribute, merged.Title);
                    xmlWriter.WriteAttributeString((string)DurationAttribute, string.Empty);
                    xmlWriter.WriteAttributeString((string)SelectedFormatAttribute, string.Empty);
                    xmlWriter.WriteAttributeString((string)ImageFileAttribute, string.Empty);
                    // For these children the status text is the current time in a fixed format,
                    // not the item's own status.
                    xmlWriter.WriteAttributeString((string)StatusAttribute, DateTime.Now.ToString(StringResources.Strings.YT0hXkr53(23320)));
                    xmlWriter.WriteAttributeString((string)OutputPathAttribute, string.Empty);

                    xmlWriter.WriteEndElement();
                }
                else if (FreeAllDownload.DownloadHelper.GetItemInfo(merged, out mergedInfo))
                {
                    xmlWriter.WriteStartElement((string)ItemElement);

                    xmlWriter.WriteAttributeString((string)StateAttribute, merged.State.ToString());

                    xmlWriter.WriteAttributeString((string)UrlAttribute, merged.Url);
                    xmlWriter.WriteAttributeString((string)TitleAttribute, merged.Title);
                    xmlWriter.WriteAttributeString((string)DurationAttribute, merged.Duration);
                    xmlWriter.WriteAttributeString((string)SelectedFormatAttribute, merged.SelectedFormat);
                    xmlWriter.WriteAttributeString((string)EstimatedSizeAttribute, merged.EstimatedSize);

                    // The thumbnail name is built from a file-safe version of the title. The final
                    // path comes from AppendIndexToFileName and is stored in the attribute so
                    // ReadItemAttributes can load it back.
                    string tmbFilename = string.Format(StringResources.Strings.YT0hXkr53(23348),
                        FileUtils.MakeSafeName(merged.Title), StringResources.Strings.YT0hXkr53(23364));

                    string sourceImagePath = Path.Combine(_DataFolder, tmbFilename);
                    string thumbnailPath = FileUtils.AppendIndexToFileName(sourceImagePath);

                    // A null image or a failed save throws and is caught; the attribute is then
                    // written empty so the element still has it.
                    try
                    {
                        merged.Image.Save(thumbnailPath);
                        xmlWriter.WriteAttributeString((string)ImageFileAttribute, thumbnailPath);
                    }
                    catch (Exception)
                    {
                        xmlWriter.WriteAttributeString((string)ImageFileAttribute, string.Empty);
                    }

                    // Writes the two fixed values that ReadItemAttributes compares against 1 to
                    // restore the checked flag.
                    xmlWriter.WriteAttributeString((string)CheckedAttribute, merged.Checked ? StringResources.Strings.YT0hXkr53(23382) : StringResources.Strings.YT0hXkr53(23376));
                    xmlWriter.WriteAttributeString((string)StatusAttribute, merged.Status);
                    xmlWriter.WriteAttributeString((string)OutputPathAttribute, mergedInfo.OutputPath);

                    // Error details are only written for failed children; on load their absence
                    // yields code 0 and a null message.
                    if (merged.State == DliItem.ItemState.Failed)
                    {
                        xmlWriter.WriteAttributeString((string)ErrorCodeAttribute, mergedInfo.ErrorCode.ToString());
                        xmlWriter.WriteAttributeString((string)ErrorMessageAttribute, mergedInfo.ErrorMessage);
                    }

                    xmlWriter.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Opens one top-level element and writes its attributes, leaving the element open for the
        /// caller to close. It returns false, writing nothing, when a non-opening item has no
        /// AdditionalInfo.
        /// </summary>
        private bool SaveItem(XmlTextWriter xmlWriter, DliItem item)
        {
            // An item still opening is saved as Ready, so the next Load puts only its URL into the
            // URL list and skips any children.
            if (item.State == DliItem.ItemState.Opening)
            {
                xmlWriter.WriteStartElement((string)ItemElement);
                xmlWriter.WriteAttributeString((string)KindAttribute, StringResources.Strings.YT0hXkr53(23388));
                xmlWriter.WriteAttributeString((string)StateAttribute, DliItem.ItemState.Ready.ToString());
                xmlWriter.WriteAttributeString((string)UrlAttribute, item.Url);
                xmlWriter.WriteAttributeString((string)TitleAttribute, item.Title);
                xmlWriter.WriteAttributeString((string)DurationAttribute, item.Duration);
                xmlWriter.WriteAttributeString((string)SelectedFormatAttribute, item.SelectedFormat);
                xmlWriter.WriteAttributeString((string)ImageFileAttribute, string.Empty);
                xmlWriter.WriteAttributeString((string)StatusAttribute, string.Empty);
                xmlWriter.WriteAttributeString((string)OutputPathAttribute, string.Empty);

                // Returning true with the element open is what the caller relies on to write
                // children and the end tag.
                return true;
            }

            FreeAllDownload.AdditionalInfo info;

            // Without item info there is no output path or playlist flag, so the item is left out
            // of the file.
            if (!FreeAllDownload.DownloadHelper.GetItemInfo(item, out info))
                return false;

            // Playlists get their own element name; ReadPlaylist stops at that name's end tag when
            // reading back.
            xmlWriter.WriteStartElement((string)(info.IsPlaylist ? PlaylistElement : ItemElement));
            xmlWriter.WriteAttributeString((string)KindAttribute, info.IsPlaylist ? StringResources.Strings.YT0hXkr53(23400) : StringResources.Strings.YT0hXkr53(23394));
            xmlWriter.WriteAttributeString((string)StateAttribute, item.State.ToString());
            xmlWriter.WriteAttributeString((string)UrlAttribute, item.Url);
            xmlWriter.WriteAttributeString((string)TitleAttribute, item.Title);
            xmlWriter.WriteAttributeString((string)EstimatedSizeAttribute, item.EstimatedSize);

            if (info.IsPlaylist)
            {
                xmlWriter.WriteAttributeString((string)VideoCountAttribute, item.VideoCount.ToString());
                xmlWriter.WriteAttributeString((string)CheckedCountAttribute, info.CheckedItems.Count.ToString());
                xmlWriter.WriteAttributeString((string)DurationAttribute, item.Duration);
                xmlWriter.WriteAttributeString((string)DefaultFormatAttribute, info.DefaultFormatForPlaylist.ToString());
            }
            else
            {
                xmlWriter.WriteAttributeString((string)DurationAttribute, item.Duration);
                xmlWriter.WriteAttributeString((string)SelectedFormatAttribute, item.SelectedFormat);
            }

            // Everything that can fail while saving the thumbnail, including a null Image, is
            // inside this block so the item is still written with an empty image path.
            try
            {
                string tmbFilename = string.Format(StringResources.Strings.YT0hXkr53(23406),
                    FileUtils.MakeSafeName(item.Title), StringResources.Strings.YT0hXkr53(23422));
                string sourceImagePath = Path.Combine(_DataFolder, tmbFilename);
                string thumbnailPath = FileUtils.AppendIndexToFileName(sourceImagePath);

                item.Image.Save(thumbnailPath);
                xmlWriter.WriteAttributeString((string)ImageFileAttribute, thumbnailPath);
            }
            catch (Exception)
            {
                xmlWriter.WriteAttributeString((string)ImageFileAttribute, string.Empty);
            }

            xmlWriter.WriteAttributeString((string)StatusAttribute, item.Status);
            xmlWriter.WriteAttributeString((string)OutputPathAttribute, info.OutputPath);

            // Matches the reader: error code and message are stored only for Failed items.
            if (item.State == DliItem.ItemState.Failed)
            {
                xmlWriter.WriteAttributeString((string)ErrorCodeAttribute, info.ErrorCode.ToString());
                xmlWriter.WriteAttributeString((string)ErrorMessageAttribute, info.ErrorMessage);
            }

            // Reached for every item that had item info, so the caller always closes the element
            // opened above.
            return true;
        }
    }
}
