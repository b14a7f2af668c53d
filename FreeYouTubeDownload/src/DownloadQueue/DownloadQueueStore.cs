/*
 * Saves a download queue to an XML file in a subfolder of a given data path and reads it back.
 * SaveQueue empties that folder and writes the entries of Items, then the entries of the shared
 * item collection that are not in Items. Thumbnails are saved as image files beside the XML, and
 * their paths are recorded in it. LoadQueue reads the file with a forward-only reader kept in a
 * field, so the read helpers must run in order: declaration, root, then items. Entries in the
 * Ready state add only their URL to entries, while Completed, Cancelled and Failed entries are
 * rebuilt into Items as DliItem objects, with playlists keeping their sub-items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using AlnoZa.AppFx;
using AlnoZa.Utils;
using AlnoZa.Controls.DliView;
using FreeAllDownload;

namespace DownloadQueue
{
    internal class DownloadQueueStore
    {
        /// <summary>
        /// The element and attribute names are typed as object and assigned once in the static
        /// constructor, so every use casts them to string.
        /// </summary>
        public static readonly object RootElement;
        public static readonly object VersionAttribute;
        public static readonly object ItemElement;
        public static readonly object GroupElement;
        public static readonly object IgnoredNameOne;
        public static readonly object IgnoredNameTwo;
        public static readonly object IgnoredNameThree;
        public static readonly object IgnoredNameFour;
        public static readonly object IgnoredNameFive;
        public static readonly object UnusedName;
        public static readonly object VideoCountAttribute;
        public static readonly object CheckedVideoCountAttribute;
        public static readonly object EstimatedSizeAttribute;
        public static readonly object AudioCountAttribute;
        public static readonly object KindAttribute;
        public static readonly object StateAttribute;
        public static readonly object StatusAttribute;
        public static readonly object UrlAttribute;
        public static readonly object TitleAttribute;
        public static readonly object DurationAttribute;
        public static readonly object SelectedFormatAttribute;
        public static readonly object ImageAttribute;
        public static readonly object LocalPathAttribute;
        public static readonly object CheckedAttribute;
        public static readonly object BytesAttribute;
        public static readonly object ErrorAttribute;

        /// <summary>
        /// Filled by LoadQueue with the rebuilt items. SaveQueue writes these first, before
        /// anything taken from itemCollection.
        /// </summary>
        public List<DliItem> Items;

        /// <summary>
        /// Shared by all instances and created by the first constructor that finds it null.
        /// </summary>
        private static ILogWriter log;
        private static readonly object DataDirectoryName;
        private static readonly object FormatVersion;

        private string dataDirectory;
        private string dataFilePath;
        private XmlTextReader reader;
        /// <summary>
        /// Stays null until ReadQueueFile runs, so GetEntries and JoinEntries depend on LoadQueue
        /// having been called first.
        /// </summary>
        private List<string> entries; // links of the items that still have to be opened
        /// <summary>
        /// The collection passed in by the caller, which SaveQueue reads by index.
        /// </summary>
        private DliItemCollection itemCollection;
        /// <summary>
        /// Marks where SaveQueue stops walking itemCollection. When it is null, the whole
        /// collection is walked.
        /// </summary>
        private DliItem currentItem;

        public DliItem GetCurrentItem()
        {
            return currentItem;
        }

        public void SetCurrentItem(DliItem item)
        {
            currentItem = item;
        }

        public DownloadQueueStore(DliItemCollection items, string dataPath)
        {
            if (log == null) log = (ILogWriter)Logger.GetLogger(typeof(DownloadQueueStore).Name);

            Items = new List<DliItem>();

            itemCollection = items;

            // The data folder is dataPath joined with DataDirectoryName. The XML file inside it is
            // named after that same folder name plus a suffix from the string table.
            dataDirectory = Path.Combine(dataPath, (string)DataDirectoryName);
            dataFilePath = Path.Combine(dataDirectory, string.Concat((string)DataDirectoryName, StringTable.Decoder.kt(29430)));
        }

        public IList<string> GetEntries()
        {
            // AsReadOnly wraps the current list instance. ReadQueueFile assigns a new list on
            // every load, so a wrapper obtained earlier does not show later loads.
            return entries.AsReadOnly();
        }

        /// <summary>
        /// Joins the entries with a separator placed only between them and returns null when there
        /// are no entries. For example, ["a","b"] gives "a" + separator + "b". Because the
        /// separator is added only after a non-empty result, leading null or empty entries get no
        /// separator.
        /// </summary>
        public string JoinEntries()
        {
            string result = null;
            foreach (string entry in entries)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result = string.Concat(result, StringTable.Decoder.kt(29442));
                }

                result = string.Concat(result, entry);
            }

            return result;
        }

        public void ClearItems()
        {
            Items.Clear();
            // Resetting the current item makes the next SaveQueue walk the whole item collection.
            SetCurrentItem(null);
        }

        public void EmptyDataDirectory()
        {
            if (log.IsInfoEnabled) log.Info(StringTable.Decoder.kt(29450));
            // Deletes the saved XML and thumbnail files in the data folder.
            FileUtils.EmptyDirectory(dataDirectory, null);
        }

        public void LoadQueue()
        {
            if (log.IsDebugEnabled) log.Debug(StringTable.Decoder.kt(29492));
            ReadQueueFile();
            if (log.IsDebugEnabled) log.Debug(StringTable.Decoder.kt(29510));
        }

        /// <summary>
        /// An error while opening the file is only logged. Parsing then resets entries and Items,
        /// so each load replaces the results of the previous one.
        /// </summary>
        private void ReadQueueFile()
        {
            try
            {
                reader = new XmlTextReader(dataFilePath);
                // With no resolver, the reader does not fetch external resources such as DTDs.
                reader.XmlResolver = null;
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled) log.Error(string.Format(StringTable.Decoder.kt(29528), ex.Message));
            }

            try
            {
                try
                {
                    entries = new List<string>();
                    Items.Clear();

                    ReadDeclaration();
                    ReadRootElement((string)RootElement);
                    ReadItems();
                }
                catch (XmlException ex)
                {
                    if (log.IsErrorEnabled) log.Error(string.Format(StringTable.Decoder.kt(29686), ex.Message));
                    // A malformed file discards every item rebuilt so far. URLs already added to
                    // entries are kept.
                    Items.Clear();
                }
                catch
                {
                    if (log.IsErrorEnabled) log.Error(StringTable.Decoder.kt(29844));
                    Items.Clear();
                }
            }
            finally
            {
                // The reader is closed whether parsing succeeded or threw.
                reader.Close();
            }
        }

        /// <summary>
        /// The very first node must be the XML declaration, otherwise the whole load is rejected.
        /// </summary>
        private void ReadDeclaration()
        {
            reader.Read();
            if (reader.NodeType != XmlNodeType.XmlDeclaration)
                throw new XmlException(StringTable.Decoder.kt(29926));
        }

        /// <summary>
        /// IsStartElement moves past whitespace and comments to the next content node before it
        /// compares the name, so blank lines after the declaration are accepted.
        /// </summary>
        private void ReadRootElement(string name)
        {
            reader.Read();
            if (!reader.IsStartElement(name))
                throw new XmlException(string.Concat(StringTable.Decoder.kt(29988), name));
        }

        /// <summary>
        /// Walks the remaining nodes. Each element with a known name is one top-level entry, and
        /// its kind attribute decides how it is read. End tags of known elements are ignored, the
        /// root end tag sets rootClosed, and comments and whitespace are skipped. Any other node
        /// throws. DoEvents lets the UI keep processing messages during a long load.
        /// </summary>
        private void ReadItems()
        {
            bool rootClosed = false;
            int kind;

            while (reader.Read())
            {
                XmlNodeType nodeType = reader.NodeType;

                if (nodeType == XmlNodeType.Element)
                {
                    if (!IsKnownElement(reader.Name))
                        throw new XmlException(string.Concat(StringTable.Decoder.kt(30058), reader.Name));

                    // A missing or non-numeric kind ends up as 0, because int.TryParse overwrites
                    // ParseInt's -1 with 0 on failure. Such an entry is therefore read as a single
                    // item.
                    ParseInt(reader.GetAttribute((string)KindAttribute), out kind);
                    ReadItem(kind);
                }
                else if (nodeType == XmlNodeType.EndElement)
                {
                    if (!IsKnownElement(reader.Name))
                    {
                        // The only unknown end tag accepted is the root's. A file that ends
                        // without it fails the check after the loop.
                        if (!reader.Name.Equals((string)RootElement))
                            throw new XmlException(string.Concat(StringTable.Decoder.kt(30112), reader.Name));

                        rootClosed = true;
                    }
                }
                else if (nodeType != XmlNodeType.Comment && nodeType != XmlNodeType.Whitespace)
                {
                    throw new XmlException(string.Concat(StringTable.Decoder.kt(30162), reader.NodeType.ToString()));
                }

                Application.DoEvents();
            }

            if (!rootClosed)
                throw new XmlException(StringTable.Decoder.kt(30208));
        }

        /// <summary>
        /// The state decides what an entry becomes. A Ready entry contributes only its URL, and if
        /// its kind is above 0, SkipItem consumes its nested elements. Finished entries become
        /// DliItems: kind 0 reads the item's attributes, kind 1 reads a playlist with its
        /// sub-items, and any other kind is added with just its URL and state.
        /// </summary>
        private void ReadItem(int kind)
        {
            DliItem.ItemState state = ParseState(reader.GetAttribute((string)StateAttribute));

            if (state == DliItem.ItemState.Ready)
            {
                entries.Add(reader.GetAttribute((string)UrlAttribute));

                if (kind > 0)
                    SkipItem();
                return;
            }

            if (state != DliItem.ItemState.Completed && state != DliItem.ItemState.Cancelled && state != DliItem.ItemState.Failed)
                return;

            DliItem item = new DliItem(reader.GetAttribute((string)UrlAttribute));
            item.State = state;

            if (kind == 0)
            {
                ReadItemAttributes(item, false);
            }
            else if (kind == 1)
            {
                ReadGroup(item);
            }

            Items.Add(item);
        }

        private void ReadItemAttributes(DliItem item, bool isSubItem)
        {
            string title = reader.GetAttribute((string)TitleAttribute);
            string duration = reader.GetAttribute((string)DurationAttribute);
            string selectedFormat = reader.GetAttribute((string)SelectedFormatAttribute);
            string imagePath = reader.GetAttribute((string)ImageAttribute);
            string status = reader.GetAttribute((string)StatusAttribute);
            string localPath = reader.GetAttribute((string)LocalPathAttribute);
            string error = reader.GetAttribute((string)ErrorAttribute);
            string estimatedSize = reader.GetAttribute((string)EstimatedSizeAttribute);
            ulong bytes = 0;

            item.Title = title;
            item.Duration = duration;
            item.SelectedFormat = selectedFormat;
            item.EstimatedSize = estimatedSize;

            try
            {
                ulong.TryParse(reader.GetAttribute((string)BytesAttribute), out bytes);

                // File.ReadAllBytes throws on a missing or null path. The Image is then left
                // unset, while bytes is kept because it was parsed first.
                item.Image = Image.FromStream(new MemoryStream(File.ReadAllBytes(imagePath)));
            }
            catch (Exception)
            {
                // Throw away broken thumbnails!
            }

            AdditionalInfo info = new AdditionalInfo();
            info.SetIsGroup(false);
            info.SetLocalPath(localPath);

            // Only sub-items carry their own checked flag and state on the element. Top-level
            // items already got their state in ReadItem.
            if (isSubItem)
            {
                int isChecked;
                ParseInt(reader.GetAttribute((string)CheckedAttribute), out isChecked);
                // Only the value 1 counts as checked, so a missing attribute leaves the sub-item
                // unchecked.
                item.Checked = isChecked == 1;
                item.State = ParseState(reader.GetAttribute((string)StateAttribute));
            }

            item.Status = status;

            info.SetBytes(bytes);
            info.SetError(error);

            item.UserData = info;
        }

        /// <summary>
        /// Reads the playlist's own attributes, then consumes child elements until the group's end
        /// tag. Each known child becomes a sub-item that is read with ReadItemAttributes and passed
        /// to info.jt. Item end tags are ignored, and any other end tag or unexpected node throws.
        /// The group element must therefore be closed by an explicit end tag, which SaveQueue
        /// writes with WriteFullEndElement.
        /// </summary>
        private void ReadGroup(DliItem group)
        {
            AdditionalInfo info = ReadGroupAttributes(group);

            while (reader.Read())
            {
                XmlNodeType nodeType = reader.NodeType;

                if (nodeType == XmlNodeType.Element)
                {
                    if (!IsKnownElement(reader.Name))
                        throw new XmlException(string.Concat(StringTable.Decoder.kt(30316), reader.Name));

                    DliItem subItem = new DliItem(reader.GetAttribute(StringTable.Decoder.kt(30306)));
                    ReadItemAttributes(subItem, true);
                    info.jt(subItem);
                }
                else if (nodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == (string)GroupElement)
                        return;

                    if (reader.Name != (string)ItemElement)
                        throw new XmlException(string.Concat(StringTable.Decoder.kt(30370), reader.Name));
                }
                else if (nodeType != XmlNodeType.Comment && nodeType != XmlNodeType.Whitespace)
                {
                    throw new XmlException(string.Concat(StringTable.Decoder.kt(30420), reader.NodeType.ToString()));
                }

                Application.DoEvents();
            }
        }

        /// <summary>
        /// Each count that fails to parse stays 0. All counts are parsed before the thumbnail, so a
        /// broken image path does not lose them. The returned info is the one ReadGroup attaches
        /// sub-items to.
        /// </summary>
        private AdditionalInfo ReadGroupAttributes(DliItem group)
        {
            string title = reader.GetAttribute((string)TitleAttribute);
            string imagePath = reader.GetAttribute((string)ImageAttribute);
            string status = reader.GetAttribute((string)StatusAttribute);
            string estimatedSize = reader.GetAttribute((string)EstimatedSizeAttribute);
            string duration = reader.GetAttribute((string)DurationAttribute);
            int videoCount = 0;
            int checkedVideoCount = 0;
            int audioCount = 0;
            string localPath = reader.GetAttribute((string)LocalPathAttribute);
            string selectedFormat = reader.GetAttribute((string)SelectedFormatAttribute);
            string error = reader.GetAttribute((string)ErrorAttribute);
            ulong bytes = 0;

            try
            {
                ulong.TryParse(reader.GetAttribute((string)BytesAttribute), out bytes);
                int.TryParse(reader.GetAttribute((string)VideoCountAttribute), out videoCount);
                int.TryParse(reader.GetAttribute((string)CheckedVideoCountAttribute), out checkedVideoCount);
                int.TryParse(reader.GetAttribute((string)AudioCountAttribute), out audioCount);

                group.Image = Image.FromStream(new MemoryStream(File.ReadAllBytes(imagePath)));
            }
            catch (Exception)
            {
                // Throw away broken thumbnails!
            }

            group.Kind = DliItem.ItemKind.Playlist;
            group.Title = title;
            group.VideoCount = videoCount;
            // The saved value comes from the number of checked sub-items at save time, not from
            // this property.
            group.CheckedVideoCount = checkedVideoCount;
            group.Duration = duration;
            group.EstimatedSize = estimatedSize;
            group.SelectedFormat = selectedFormat;
            group.State = ParseState(reader.GetAttribute((string)StateAttribute));
            group.Status = status;

            AdditionalInfo info = new AdditionalInfo();
            info.SetIsGroup(true);
            info.saDgPlWKZ(true);
            info.js(localPath);
            info.SetLocalPath(localPath);
            info.SetError(error);
            info.SetBytes(bytes);
            info.SetAudioCount(audioCount);

            group.UserData = info;

            return info;
        }

        /// <summary>
        /// Consumes the nested content of a Ready entry that is not read. Nested elements must be
        /// item elements, and item end tags are skipped. The method returns at the end tag whose
        /// name comes from the string table, and throws on any other tag or node. It returns
        /// quietly if the file ends first.
        /// </summary>
        private void SkipItem()
        {
            while (reader.Read())
            {
                XmlNodeType nodeType = reader.NodeType;

                if (nodeType == XmlNodeType.Element)
                {
                    if (reader.Name != (string)ItemElement)
                        throw new XmlException(string.Concat(StringTable.Decoder.kt(30466), reader.Name));
                }
                else if (nodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name != (string)ItemElement)
                    {
                        if (reader.Name == StringTable.Decoder.kt(30532))
                            return;

                        throw new XmlException(string.Concat(StringTable.Decoder.kt(30552), reader.Name));
                    }
                }
                else if (nodeType != XmlNodeType.Comment && nodeType != XmlNodeType.Whitespace)
                {
                    throw new XmlException(string.Concat(StringTable.Decoder.kt(30618), reader.NodeType.ToString()));
                }
            }
        }

        /// <summary>
        /// Compares the value against enum names with exact, case-sensitive matching. A null or
        /// unknown value falls back to Ready, so "completed" in lower case would make the entry a
        /// bare URL in entries.
        /// </summary>
        private DliItem.ItemState ParseState(string value)
        {
            if (DliItem.ItemState.Ready.ToString().Equals(value)) return DliItem.ItemState.Ready;
            if (DliItem.ItemState.Completed.ToString().Equals(value)) return DliItem.ItemState.Completed;
            if (DliItem.ItemState.Failed.ToString().Equals(value)) return DliItem.ItemState.Failed;
            if (DliItem.ItemState.Cancelled.ToString().Equals(value)) return DliItem.ItemState.Cancelled;

            return DliItem.ItemState.Ready;
        }

        /// <summary>
        /// Accepts the group name, the five IgnoredName values and the item name, using ordinal,
        /// case-sensitive matching. An element with one of the IgnoredName names is read like any
        /// other entry.
        /// </summary>
        private bool IsKnownElement(string name)
        {
            string[] names = new string[7];
            names[0] = (string)GroupElement;
            names[1] = (string)IgnoredNameOne;
            names[2] = (string)IgnoredNameTwo;
            names[3] = (string)IgnoredNameThree;
            names[4] = (string)IgnoredNameFour;
            names[5] = (string)IgnoredNameFive;
            names[6] = (string)ItemElement;
            List<string> list = new List<string>(names);
            return list.IndexOf(name) != -1;
        }

        /// <summary>
        /// int.TryParse does not throw on bad text and sets 0 when it fails. So "12" gives 12,
        /// while "x" or null gives 0, and the -1 set first never survives.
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
                throw new XmlException(string.Concat(StringTable.Decoder.kt(30664), value));
            }
        }

        /// <summary>
        /// Save tree of the items
        /// </summary>
        public void SaveQueue()
        {
            // Emptying the folder first removes the old XML and every earlier thumbnail, because
            // each save writes thumbnails again under newly built names.
            if (log.IsInfoEnabled) log.Info(StringTable.Decoder.kt(30702));
            FileUtils.EmptyDirectory(dataDirectory, null);

            try
            {
                Directory.CreateDirectory(dataDirectory); // Create if not exist
            }
            catch (Exception)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Concat(StringTable.Decoder.kt(30720), dataDirectory));
                return;
            }

            try
            {
                XmlTextWriter writer = new XmlTextWriter(dataFilePath, null);

                try
                {
                    writer.WriteStartDocument();

                    // Root element of the file
                    writer.WriteStartElement((string)RootElement);

                    writer.WriteAttributeString((string)VersionAttribute, (string)FormatVersion);

                    // When WriteItem returns true, it has left an element open. Sub-items are
                    // written inside it, and then it is closed. When it returns false, nothing was
                    // written.
                    foreach (DliItem item in Items)
                    {
                        if (WriteItem(writer, item))
                        {
                            WriteGroupItems(writer, item);
                            writer.WriteFullEndElement();
                        }
                    }

                    // Starts just before the current item, or at the end of the collection when
                    // there is none. For example, with 5 items and the current one at index 3, i
                    // runs 2, 1, 0. If the current item is not in the collection, IndexOf gives
                    // -1, last becomes -2, and nothing is written.
                    int last = GetCurrentItem() != null ? itemCollection.IndexOf(GetCurrentItem()) - 1 : itemCollection.Count - 1;

                    for (int i = last; i >= 0; i--)
                    {
                        DliItem collectionItem = itemCollection[i];

                        // Skips items already written from Items, so each item appears only once
                        // in the file.
                        if (Items.Count <= 0 || Items.IndexOf(collectionItem) < 0)
                        {
                            if (WriteItem(writer, collectionItem))
                            {
                                WriteGroupItems(writer, collectionItem);
                                writer.WriteFullEndElement();
                            }
                        }
                    }

                    // WriteFullEndElement writes a real end tag even for an empty element.
                    // ReadItems needs that tag to set rootClosed, and ReadGroup needs a group's
                    // end tag to stop.
                    writer.WriteFullEndElement();

                    writer.Flush();
                }
                finally
                {
                    if (writer != null)
                        writer.Close();
                }
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Concat(StringTable.Decoder.kt(30752), ex.Message));
            }

            if (log.IsInfoEnabled) log.Info(StringTable.Decoder.kt(30812));
        }

        /// <summary>
        /// Writes the sub-items of a playlist inside its open element. Nothing is written when the
        /// item has no info, is not a group, or has no sub-item list. Sub-items without info are
        /// skipped.
        /// </summary>
        private void WriteGroupItems(XmlTextWriter writer, DliItem group)
        {
            AdditionalInfo info;

            if (!ItemLookup.Default.TryGetInfo(group, out info))
                return;

            if (!info.IsGroup() || info.GetSubItems() == null)
                return;

            foreach (DliItem subItem in info.GetSubItems())
            {
                // A sub-item that is still opening is saved as Cancelled with empty fields, and
                // its status is the current time formatted by a string-table pattern. On load,
                // ReadItemAttributes restores it as Cancelled.
                if (subItem.State == DliItem.ItemState.Opening)
                {
                    writer.WriteStartElement((string)ItemElement);
                    writer.WriteAttributeString((string)KindAttribute, StringTable.Decoder.kt(30830));
                    writer.WriteAttributeString((string)StateAttribute, DliItem.ItemState.Cancelled.ToString());
                    writer.WriteAttributeString((string)UrlAttribute, subItem.Url);
                    writer.WriteAttributeString((string)TitleAttribute, subItem.Title);
                    writer.WriteAttributeString((string)DurationAttribute, string.Empty);
                    writer.WriteAttributeString((string)SelectedFormatAttribute, string.Empty);
                    writer.WriteAttributeString((string)ImageAttribute, string.Empty);
                    writer.WriteAttributeString((string)StatusAttribute, DateTime.Now.ToString(StringTable.Decoder.kt(30836)));
                    writer.WriteAttributeString((string)LocalPathAttribute, string.Empty);
                    writer.WriteEndElement();
                }
                else
                {
                    AdditionalInfo subInfo;

                    if (ItemLookup.Default.TryGetInfo(subItem, out subInfo))
                    {
                        writer.WriteStartElement((string)ItemElement);
                        writer.WriteAttributeString((string)StateAttribute, subItem.State.ToString());
                        writer.WriteAttributeString((string)UrlAttribute, subItem.Url);
                        writer.WriteAttributeString((string)TitleAttribute, subItem.Title);
                        writer.WriteAttributeString((string)DurationAttribute, subItem.Duration);
                        writer.WriteAttributeString((string)SelectedFormatAttribute, subItem.SelectedFormat);
                        writer.WriteAttributeString((string)EstimatedSizeAttribute, subItem.EstimatedSize);

                        // Write thumbnail file
                        string fileName = string.Format(StringTable.Decoder.kt(30864), FileUtils.MakeSafeName(subItem.Title), StringTable.Decoder.kt(30880));
                        string filePath = Path.Combine(dataDirectory, fileName);
                        // The path returned by AppendIndexToFileName is both where the image is
                        // saved and what the XML records.
                        string uniquePath = FileUtils.AppendIndexToFileName(filePath);
                        try
                        {
                            // If Image is null or saving fails, the attribute is written empty,
                            // and loading then leaves that sub-item without a thumbnail.
                            subItem.Image.Save(uniquePath);
                            writer.WriteAttributeString((string)ImageAttribute, uniquePath);
                        }
                        catch (Exception)
                        {
                            writer.WriteAttributeString((string)ImageAttribute, string.Empty);
                        }

                        writer.WriteAttributeString((string)CheckedAttribute, subItem.Checked ? StringTable.Decoder.kt(30898) : StringTable.Decoder.kt(30892));
                        writer.WriteAttributeString((string)StatusAttribute, subItem.Status);
                        writer.WriteAttributeString((string)LocalPathAttribute, subInfo.GetLocalPath());

                        // Add error description for failed item
                        if (subItem.State == DliItem.ItemState.Failed)
                        {
                            // Only failed items store bytes and an error. Other items load with 0
                            // bytes and a null error.
                            writer.WriteAttributeString((string)BytesAttribute, subInfo.GetBytes().ToString());
                            writer.WriteAttributeString((string)ErrorAttribute, subInfo.GetError());
                        }

                        writer.WriteEndElement();
                    }
                }
            }
        }

        /// <summary>
        /// Translate an item definition
        /// </summary>
        private bool WriteItem(XmlTextWriter writer, DliItem item)
        {
            // Returns true when it has opened an element that the caller must close. An item that
            // is still opening is written as Ready, so LoadQueue keeps only its URL. Any other
            // item needs info from ItemLookup, or nothing is written and the method returns false.
            AdditionalInfo info;

            if (item.State == DliItem.ItemState.Opening)
            {
                writer.WriteStartElement((string)ItemElement);
                writer.WriteAttributeString((string)KindAttribute, StringTable.Decoder.kt(30904));
                writer.WriteAttributeString((string)StateAttribute, DliItem.ItemState.Ready.ToString());
                writer.WriteAttributeString((string)UrlAttribute, item.Url);
                writer.WriteAttributeString((string)TitleAttribute, item.Title);
                writer.WriteAttributeString((string)DurationAttribute, item.Duration);
                writer.WriteAttributeString((string)SelectedFormatAttribute, item.SelectedFormat);
                writer.WriteAttributeString((string)ImageAttribute, string.Empty);
                writer.WriteAttributeString((string)StatusAttribute, string.Empty);
                writer.WriteAttributeString((string)LocalPathAttribute, string.Empty);

                return true;
            }

            if (!ItemLookup.Default.TryGetInfo(item, out info))
                return false;

            // Groups get the group element name, which ReadGroup later relies on to find the end
            // of the playlist.
            writer.WriteStartElement(info.IsGroup() ? (string)GroupElement : (string)ItemElement); // Start the item element
            writer.WriteAttributeString((string)KindAttribute, info.IsGroup() ? StringTable.Decoder.kt(30916) : StringTable.Decoder.kt(30910));
            writer.WriteAttributeString((string)StateAttribute, item.State.ToString());
            writer.WriteAttributeString((string)UrlAttribute, item.Url);
            writer.WriteAttributeString((string)TitleAttribute, item.Title);
            writer.WriteAttributeString((string)EstimatedSizeAttribute, item.EstimatedSize);

            if (info.IsGroup())
            {
                writer.WriteAttributeString((string)VideoCountAttribute, item.VideoCount.ToString());
                // The checked count is taken from the checked sub-items at save time and restored
                // into CheckedVideoCount on load.
                writer.WriteAttributeString((string)CheckedVideoCountAttribute, info.GetCheckedSubItems().Count.ToString());
                writer.WriteAttributeString((string)DurationAttribute, item.Duration);
                writer.WriteAttributeString((string)AudioCountAttribute, info.GetAudioCount().ToString());
            }
            else
            {
                writer.WriteAttributeString((string)DurationAttribute, item.Duration);
                writer.WriteAttributeString((string)SelectedFormatAttribute, item.SelectedFormat);
            }

            // Write thumbnail file
            try
            {
                // The file name is built from the item's title, made safe for file names, and a
                // string-table extension. A missing or unsaveable Image throws here, and the
                // attribute is written empty.
                string fileName = string.Format(StringTable.Decoder.kt(30922), FileUtils.MakeSafeName(item.Title), StringTable.Decoder.kt(30938));
                string filePath = Path.Combine(dataDirectory, fileName);
                string uniquePath = FileUtils.AppendIndexToFileName(filePath);

                item.Image.Save(uniquePath);
                writer.WriteAttributeString((string)ImageAttribute, uniquePath);
            }
            catch (Exception)
            {
                writer.WriteAttributeString((string)ImageAttribute, string.Empty);
            }

            writer.WriteAttributeString((string)StatusAttribute, item.Status);
            writer.WriteAttributeString((string)LocalPathAttribute, info.GetLocalPath());

            // As with sub-items, bytes and error are written only for failed items.
            if (item.State == DliItem.ItemState.Failed)
            {
                writer.WriteAttributeString((string)BytesAttribute, info.GetBytes().ToString());
                writer.WriteAttributeString((string)ErrorAttribute, info.GetError());
            }

            return true;
        }

        /// <summary>
        /// Runs once before first use and sets every name used by both the reader and the writer,
        /// so saving and loading always share the same names.
        /// </summary>
        static DownloadQueueStore()
        {
            RootElement = StringTable.Decoder.kt(30950);

            VersionAttribute = StringTable.Decoder.kt(30968);
            ItemElement = StringTable.Decoder.kt(30986);
            GroupElement = StringTable.Decoder.kt(31000);
            IgnoredNameOne = StringTable.Decoder.kt(31020);
            IgnoredNameTwo = StringTable.Decoder.kt(31046);
            IgnoredNameThree = StringTable.Decoder.kt(31076);
            IgnoredNameFour = StringTable.Decoder.kt(31102);

            IgnoredNameFive = StringTable.Decoder.kt(31118);

            UnusedName = StringTable.Decoder.kt(31140);
            VideoCountAttribute = StringTable.Decoder.kt(31156);
            CheckedVideoCountAttribute = StringTable.Decoder.kt(31194);
            EstimatedSizeAttribute = StringTable.Decoder.kt(31234);
            AudioCountAttribute = StringTable.Decoder.kt(31264);
            KindAttribute = StringTable.Decoder.kt(31320);
            StateAttribute = StringTable.Decoder.kt(31332);
            StatusAttribute = StringTable.Decoder.kt(31346);
            UrlAttribute = StringTable.Decoder.kt(31362);
            TitleAttribute = StringTable.Decoder.kt(31372);
            DurationAttribute = StringTable.Decoder.kt(31386);
            SelectedFormatAttribute = StringTable.Decoder.kt(31406);
            ImageAttribute = StringTable.Decoder.kt(31422);
            LocalPathAttribute = StringTable.Decoder.kt(31444);
            CheckedAttribute = StringTable.Decoder.kt(31468);
            BytesAttribute = StringTable.Decoder.kt(31486);
            ErrorAttribute = StringTable.Decoder.kt(31508);

            DataDirectoryName = StringTable.Decoder.kt(31536);
            FormatVersion = StringTable.Decoder.kt(31554);
        }
    }
}
