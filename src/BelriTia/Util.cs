using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Net;
using Microsoft.Win32;
using System.Net.NetworkInformation;

namespace BelriTia
{
    public class Util
    {
        public delegate void SetControlPropertyThreadSafeDelegate(Control control, string propertyName, object propertyValue);

        public delegate void Callback();
        public delegate void CallbackB(bool arg1);
        public delegate int CallbackBRetI(bool arg1);
        public delegate bool CallbackIRetB(int arg1);
        public delegate int CallbackIRetI(int arg1);
        public delegate void CallbackO(object arg1);
        public delegate int CallbackOORetI(object arg1, object arg2);
        public delegate string CallbackOORetS(object arg1, object arg2);
        public delegate int CallbackORetI(object arg1);
        public delegate object CallbackORetO(object arg1);
        public delegate string CallbackORetS(object arg1);
        public delegate int CallbackRetI();
        public delegate string CallbackRetS();
        public delegate void CallbackS(string arg1);
        public delegate int CallbackSBRetI(string arg1, bool arg2);
        public delegate void ResizeArrayCallback<T>(ref T[] array, int newSize);

        private const int EM_SETTABSTOPS = 0x0CB;
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr h, int msg, int wParam, int[] lParam);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr GetFocus();

        /// <summary>
        /// Compare two things by name.  Allows nulls.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        /// <returns></returns>
        public static int CompareByName<T>( T arg1, T arg2 )
        {
            // Nulls sort before everything, and two nulls compare equal. Non-null items compare by
            // ToString with the current culture's string comparison.
            if ( arg1 == null )
            {
                if ( arg2 != null )
                    return -1;
                else
                    return 0;
            }
            if ( arg2 == null )
                return 1;
            return string.Compare( arg1.ToString(), arg2.ToString() );
        }

        /// <summary>
        /// Checks if a list is sorted.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool IsListSorted<T>( List<T> list )
        {
            // This works on a copy so the caller's list is never reordered. List.Sort is not
            // stable, so distinct items that share a name may swap, and SequenceEqual then reports
            // false.
            List<T> sorted = new List<T>( list );
            sorted.Sort( CompareByName );
            return sorted.SequenceEqual( list );
        }

        /// <summary>
        /// This routine will add a new element to a list.  If the list should remain sorted, set sort to
        /// true.  Otherwise it will append to the end of the current list.  If queryUser is true, it will
        /// ask the user if it's okay to sort the list if the list is not already sorted.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        /// <param name="list"></param>
        /// <param name="listName"></param>
        /// <param name="queryUser"></param>
        /// <param name="sort"></param>
        public static void AddItemToSortedList<T>( T item, List<T> list, string listName, bool queryUser, ref bool sort )
        {
            // Sortedness must be tested before the Add, because the new item would usually break
            // the order and trigger a needless prompt.
            bool alreadySorted = IsListSorted( list );
            list.Add( item );
            if ( sort )
            {
                // If queryUser is false, an unsorted list is sorted without asking. If the user
                // cancels, the caller's sort flag is cleared through the ref, so later adds stop
                // asking.
                if ( !alreadySorted & queryUser )
                    if ( !MsgBox.OKCancel( listName + " is not sorted but sort is enabled.  Okay to sort entire list?", "Confirm" ) )
                        sort = false;
                if ( sort )
                    list.Sort( CompareByName );
            }
            return;
        }

        /// <summary>
        /// Sets a control value in a thread safe way to allow multi-threaded applications.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        public static void SetControlPropertyThreadSafe( Control control, string propertyName, object propertyValue )
        {
            // Invoke blocks until the UI thread has run the setter, so the property is set by the
            // time this returns.
            if ( control.InvokeRequired )
                control.Invoke( new SetControlPropertyThreadSafeDelegate( SetControlPropertyThreadSafe ), new object[] { control, propertyName, propertyValue } );
            else
                control.GetType().InvokeMember( propertyName, BindingFlags.SetProperty, null, control, new object[] { propertyValue } );
        }

        /// <summary>
        /// Returns true if the object is locked.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static bool IsLocked( Object o )
        {
            bool lockTaken = false;
            try
            {
                // TryEnter with no timeout never blocks. lockTaken is true when o could be taken
                // at once, and that includes a thread that already holds o, because Monitor is
                // reentrant. The result describes one instant only, since another thread may take
                // the lock right after Exit.
                Monitor.TryEnter( o, ref lockTaken );
            }
            finally
            {
                if ( lockTaken )
                    Monitor.Exit( o );
            }
            return !lockTaken;
        }

        /// <summary>
        /// Checks if a particular IP port is available.
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public static bool IsIPPortAvailable( int port )
        {
            // Only TCP listeners are checked. UDP and outgoing connections are not. The port can
            // also be taken between this check and a later bind.
            IPEndPoint[] tcpConnInfoArray = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();

            foreach ( IPEndPoint endpoint in tcpConnInfoArray )
            {
                if ( endpoint.Port == port )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the install directory of the specfified app.
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        public static string FindApplicationInstallDirectory( string appName )
        {
            // In a 32-bit process, this HKLM path is redirected to the 32-bit registry view.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey( "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall" );
            string[] subKeyNames = rk.GetSubKeyNames();
            using ( rk )
            for ( int i = 0; i < subKeyNames.Length; i++ )
            {
                using ( RegistryKey key = rk.OpenSubKey( subKeyNames[i] ) )
                try
                {
                    // Subkeys without DisplayName or InstallLocation throw here and are skipped.
                    // The match is exact and case-sensitive, and the first match wins. If nothing
                    // matches, "" is returned.
                    if ( key.GetValue( "DisplayName" ).ToString() == appName )
                    {
                        return key.GetValue( "InstallLocation" ).ToString();
                    }
                }
                catch
                { }
            }
            return "";
        }

        public static bool Is32BitProcess()
        {
            return Marshal.SizeOf( typeof( IntPtr ) ) != 8;
        }

        public static bool Is64BitProcess()
        {
            return Marshal.SizeOf( typeof( IntPtr ) ) == 8;
        }

        public static bool HasVS2015Runtine()
        {
            try
            {
                string REGISTRY_ROOT_X64 = "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\14.0\\VC\\Runtimes\\x64";
                string REGISTRY_ROOT_x86 = "SOFTWARE\\Microsoft\\VisualStudio\\14.0\\VC\\Runtimes\\x86";
                string registryKey = "";
                if ( Is64BitProcess() )
                    registryKey = REGISTRY_ROOT_X64;
                else
                    registryKey = REGISTRY_ROOT_x86;
                // An empty machine name opens the local machine's hive.
                RegistryKey mainkey = RegistryKey.OpenRemoteBaseKey( RegistryHive.LocalMachine, "" );
                using ( RegistryKey key = mainkey.OpenSubKey(registryKey) )
                {
                    // A missing key leaves key null, so this throws and the catch returns false.
                    string val = key.GetValue("Installed", "").ToString();
                    if(val == "1")
                    {
                        return true;
                    }
                }

            }
            catch(Exception)
            {
            }
            return false;
        }

        public static bool HasDotNet4()
        {
            string[] versions = null;
            Util.GetVersionsFromRegistry(ref versions);
            string s = "OS Versions:";
            for(int i = 0; i < versions.Length; i++)
            {
                s = s + versions[i] + "; ";
            }
            // The list goes to the debugger's output, so the check does not wait on a dialog.
            Debug.WriteLine(s);
            for(int i = 0;i < versions.Length; i++)
            {
                // A version counts as soon as its string begins with "4".
                if (versions[i].StartsWith("4"))
                {
                    return true;
                }
            }
            return false;
        }

        public static void GetVersionsFromRegistry(ref string[] versions)
        {
            string REGISTRY_ROOT = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\";
            List<string> versionList = new List<string>();
            using (RegistryKey mainkey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey key = mainkey.OpenSubKey(REGISTRY_ROOT))
            {
                foreach (String subkey_name in key.GetSubKeyNames())
                {
                    if (subkey_name.StartsWith("v"))
                    {
                        RegistryKey subkey = key.OpenSubKey(subkey_name);

                        string version = (string)subkey.GetValue("Version", "");
                        string sp = subkey.GetValue("SP", "").ToString();
                        string install = subkey.GetValue("Install", "").ToString();
                        if (install == "")//means .NET Framework 1.0 or there is no registry key Install
                        {
                            Console.WriteLine(subkey_name + "  " + version);
                            if (version != "")
                            {
                                versionList.Add(version);
                            }
                        }
                        else if (sp != "" && install == "1")
                        {
                            Console.WriteLine(subkey_name + "  " + version + "  SP" + sp);
                            if (version != "")
                            {
                                versionList.Add(version + " SP" + sp);
                            }
                        }
                        // Keys with no Version value of their own carry it in child keys. Those
                        // children are listed as "version childname", plus "SPn" when a service
                        // pack value is present.
                        if (version == "")
                        {
                            foreach (String subkey_version in subkey.GetSubKeyNames())
                            {
                                RegistryKey subkey2 = subkey.OpenSubKey(subkey_version);
                                version = (string)subkey2.GetValue("Version", "");
                                if (version != "")
                                {
                                    sp = subkey2.GetValue("SP", "").ToString();
                                }
                                install = subkey2.GetValue("Install", "").ToString();
                                if (install == "") //means .NET Framework 1.0 or there is no registry key Install
                                {
                                    Console.WriteLine(subkey_name + "  " + version);
                                    versionList.Add(version);
                                }
                                else if (sp != "" && install == "1")
                                {
                                    Console.WriteLine("  " + subkey_version + "  " + version + "  SP" + sp);
                                    versionList.Add(version + " " + subkey_version + " SP" + sp);
                                }
                                else if (install == "1")
                                {
                                    Console.WriteLine("  " + subkey_version + "  " + version);
                                    versionList.Add(version + " " + subkey_version);
                                }
                                subkey2.Close();
                            }
                        }
                        subkey.Close();
                    }
                }
                versions = versionList.ToArray();
            }
        }

        public static int DLLPlatformType(string fileName)
        {
            Assembly assembly;
            PortableExecutableKinds peKind;
            ImageFileMachine machine;

            if (fileName == null)
            {
                // -114 means the user cancelled the file dialog.
                if (FileIO.BrowseOpenFile("", true, "", ref fileName) == false)
                    return -114;
            }
            try
            {
                // LoadFile loads the assembly into the current AppDomain, where it stays for the
                // life of the process. A native DLL throws and returns -104.
                assembly = Assembly.LoadFile(fileName);
                assembly.ManifestModule.GetPEKind(out peKind, out machine);
                int type = 0;
                // A managed assembly always carries ILOnly, so only ILOnly alone means any CPU;
                // the platform is otherwise read from the PE32Plus and 32-bit flags.
                if (peKind == PortableExecutableKinds.ILOnly)
                {
                    type = 3;
                }
                else if (peKind == 0)
                {
                    type = 0;
                }
                else if ((peKind & PortableExecutableKinds.PE32Plus) != 0)
                {
                    type = 2;
                }
                else if ((peKind & PortableExecutableKinds.Required32Bit) != 0)
                {
                    type = 1;
                }
                else if ((peKind & PortableExecutableKinds.Unmanaged32Bit) != 0)
                {
                    type = 1;
                }
                return type;
            }
            catch
            {
                return -104;
            }
        }

        public static bool IsManagedAssembly(string fileName)
        {
            using (Stream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                // The DOS header is 64 bytes and holds the PE header offset at 0x3C, so a shorter
                // file cannot be a PE image.
                if (fs.Length < 64)
                    return false;

                //PE Header starts @ 0x3C (60). Its a 4 byte header.
                fs.Position = 0x3C;
                // The 256-byte margin checked below keeps every later read inside the file, so
                // none of them can hit end of stream.
                uint peHeaderPointer = br.ReadUInt32();
                // A zero offset falls back to 0x80 rather than failing.
                if (peHeaderPointer == 0)
                    peHeaderPointer = 0x80;

                // Ensure there is at least enough room for the following structures:
                //     24 byte PE Signature & Header
                //     28 byte Standard Fields (24 bytes for PE32+)
                //     68 byte NT Fields       (88 bytes for PE32+)
                // >= 128 byte Data Dictionary Table
                if (peHeaderPointer > fs.Length - 256)
                    return false;

                // Check the PE signature.  Should equal 'PE\0\0'.
                fs.Position = peHeaderPointer;
                uint peHeaderSignature = br.ReadUInt32();
                if (peHeaderSignature != 0x00004550)
                    return false;

                // skip over the PEHeader fields
                fs.Position += 20;

                const ushort PE32 = 0x10b;
                const ushort PE32Plus = 0x20b;

                // Read PE magic number from Standard Fields to determine format.
                var peFormat = br.ReadUInt16();
                if (peFormat != PE32 && peFormat != PE32Plus)
                    return false;

                // Read the 15th Data Dictionary RVA field which contains the CLI header RVA.
                // When this is non-zero then the file contains CLI data otherwise not.
                ushort dataDictionaryStart = (ushort)(peHeaderPointer + (peFormat == PE32 ? 232 : 248));
                // The data directory starts after the 4-byte signature, the 20-byte COFF header
                // and the optional header's standard and NT fields. That is 96 bytes for PE32 or
                // 112 for PE32+. The CLI header is entry 14 of 8-byte entries, which adds 112.
                // PE32: 4 + 20 + 96 + 112 = 232. PE32+: 4 + 20 + 112 + 112 = 248.
                fs.Position = dataDictionaryStart;

                uint cliHeaderRva = br.ReadUInt32();
                if (cliHeaderRva == 0)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Sleep the given number of ms.
        /// </summary>
        /// <param name="ms"></param>
        public static void Sleep(int ms)
        {
            Thread.Sleep( ms );
        }

        /// <summary>
        /// Sleep the given number of ms (then call DoEvents so the machine becomes responsive).
        /// </summary>
        /// <param name="ms"></param>
        public static void SleepDoEvents( int ms )
        {
            Thread.Sleep( ms );
            // DoEvents runs pending window messages, so event handlers, including ones that
            // re-enter the caller, can run before this returns.
            Application.DoEvents();
        }

        /// <summary>
        /// Call write to write arg.  Call read to read arg.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fs"></param>
        /// <param name="formatter"></param>
        /// <param name="write"></param>
        /// <param name="arg"></param>
        public static void ConfigIO<T>( FileStream fs, BinaryFormatter formatter, bool write, ref T arg )
        {
            // Reading and writing go through one call so that a single sequence of ConfigIO calls
            // both saves and loads. The order of calls must be the same in both directions.
            if ( write )
                formatter.Serialize( fs, arg );
            else
                arg = (T)formatter.Deserialize( fs );
        }

        /// <summary>
        /// Returns true if the Control key is pressed.
        /// </summary>
        /// <returns></returns>
        public static bool IsControlKeyPressed()
        {
            return ( Control.ModifierKeys & Keys.Control ) == Keys.Control;
        }
        /// <summary>
        /// Returns true if the Shift key is pressed.
        /// </summary>
        /// <returns></returns>
        public static bool IsShiftKeyPressed()
        {
            return ( Control.ModifierKeys & Keys.Shift ) == Keys.Shift;
        }
        /// <summary>
        /// Returns true if the Alt key is pressed.
        /// </summary>
        /// <returns></returns>
        public static bool IsAltKeyPressed()
        {
            return ( Control.ModifierKeys & Keys.Alt ) == Keys.Alt;
        }

        /// <summary>
        /// Returns true if the specified process is running.
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public static bool IsProcessRunning( string processName )
        {
            // The process name is given without its ".exe" extension.
            Process[] pname = Process.GetProcessesByName( processName );
            if ( pname.Length == 0 )
                return false;
            else
                return true;
        }

        public static bool IsAdministrator()
        {
            return ( new WindowsPrincipal( WindowsIdentity.GetCurrent() ) )
                .IsInRole( WindowsBuiltInRole.Administrator );
        }

        /// <summary>
        /// Can optionally pass a list of control names that can be disabled/enabled.
        /// </summary>
        /// <param name="control">passed for recursive calls</param>
        /// <param name="enabled">whether or not to enable</param>
        /// <param name="exempt">which controls by name NOT to change</param>
        public static void EnableControls( Control control, bool enabled, List<string> exempt )
        {
            foreach ( Control item in control.Controls )
            {
                // An exempt container is skipped together with everything inside it.
                if ( exempt == null || !exempt.Contains( item.Name ) )
                {
                    // Types are matched by their exact runtime Name, so a subclass of Panel,
                    // GroupBox or Label is treated as an ordinary control. Its Enabled flag is set
                    // directly instead of recursing into it.
                    if ( item.GetType().Name != "Label" && item.GetType().Name != "StatusStrip" )
                    {
                        if ( item.GetType().Name == "Panel" )
                            EnableControls( item, enabled, exempt );
                        else if ( item.GetType().Name == "GroupBox" )
                            EnableControls( item, enabled, exempt );
                        else if ( item.GetType().Name == "TabPage" )
                            EnableControls( item, enabled, exempt );
                        else
                            item.Enabled = enabled;
                    }
                }
            }
        }

        public static void EnableControls( Control control, bool enabled )
        {
            Util.EnableControls( control, enabled, null );
        }

        /// <summary>
        /// Sets the tab spacing in a textbox.
        /// </summary>
        /// <param name="controlHandle"></param>
        /// <param name="spacing"></param>
        public static void SetTabStops( IntPtr controlHandle, int spacing )
        {
            int[] Tabstops = { spacing };
            // With a count of 1, the value sets a stop at every multiple of spacing, measured in
            // dialog units.
            Util.SendMessage( controlHandle, EM_SETTABSTOPS, 1, Tabstops );
        }

        /// <summary>
        /// Marks line breaks with '\r\n' so they display properly in a ToolTip.
        /// Newlines are treated differently since if there are any line breaks, the incoming string
        /// is returned, and the code below is ignored.
        /// minWidth specifies a minimum width line (breaks at the first space greater than the minWidth.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="minWidth"></param>
        /// <returns></returns>
        public static string BuildMultilineTooltipString(string src, int minWidth)
        {
            if(src == "")
                return "";          // handle empty string case

            string builtString = "";

            int cidx = 0;           // current index in string
            int copyIdx = 0;    // current copy index in string

            // if there is a line break in the source, return it as is
            if(src.IndexOf(Environment.NewLine, 0) >= 0)
                return src;
            if(src.IndexOf('\n', 0) >= 0)
                return src;

            while(cidx < src.Length)
            {
                int idx = src.IndexOf(Environment.NewLine, cidx);
                int idx2 = src.IndexOf(' ', cidx);

                if(idx != -1 && (idx2 == -1 || idx < idx2))
                {
                    if(builtString != "")
                        builtString = builtString + Environment.NewLine;

                    builtString = builtString + src.Substring(copyIdx, idx - copyIdx);
                    cidx = idx + 1; // update current index, move beyond the line break
                    copyIdx = idx + 1;
                    continue;
                }

                if(idx2 >= 0)
                {
                    // A break is placed only at the first space where the pending segment is
                    // already longer than minWidth, so lines run past minWidth and the space at
                    // the break is dropped. For example, "aaa bbb ccc ddd" with minWidth 5 becomes
                    // "aaa bbb" + NewLine + "ccc ddd".
                    if(idx2 - copyIdx > minWidth)
                    {
                        if(builtString != "")
                            builtString = builtString + Environment.NewLine;
                        builtString = builtString + src.Substring(copyIdx, idx2 - copyIdx);
                        cidx = idx2 + 1; // update current index, move beyond the space
                        copyIdx = idx2 + 1;
                    }
                    else
                        cidx = idx2 + 1;
                }
                else
                    break;
            }

            if(builtString != "")
                builtString = builtString + Environment.NewLine;
            builtString = builtString + src.Substring( copyIdx );
                
            return builtString;
        }

        /// <summary>
        /// Sets the height of a combo box.
        /// </summary>
        /// <param name="cb"></param>
        /// <param name="height"></param>
        public static void SetComboBoxHeight( ComboBox cb, int height )
        {
            // Each call attaches another DrawItem handler, so calling twice on one combo box draws
            // every item twice. Call it once per combo box.
            cb.DrawItem += new DrawItemEventHandler( ComboBox_DrawItem );
            cb.IntegralHeight = true;
            cb.DrawMode = DrawMode.OwnerDrawVariable;
            // For example, a height of 30 gives an item height of 24.
            cb.ItemHeight = height - 6;
        }

        /// <summary>
        /// Draws a combo box item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void ComboBox_DrawItem( object sender, DrawItemEventArgs e )
        {
            Graphics g = e.Graphics;
            Rectangle rect = e.Bounds;
            // Index is -1 when there is no item to draw, such as an empty edit area, and then
            // nothing is drawn.
            if (e.Index >= 0)
            {
                string n = ((ComboBox)sender).Items[e.Index].ToString();
                Font f = ((ComboBox)sender).Font;

                e.DrawBackground();
                SolidBrush b = new SolidBrush(e.ForeColor);
                g.DrawString(n, f, b, rect.X, rect.Top);
                b.Dispose();
                e.DrawFocusRectangle();
            }
        }

        /// <summary>
        /// Finds an item in the list by its name and removes it.  Returns if the item was found.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool RemoveNamedListItem<T>( List<T> list, string name )
        {
            if ( name == null || name == "" )
                return false;
            // Items match by ToString, case-sensitively, and only the first match is removed. Null
            // or empty names never match.
            for ( int idx = 0; idx < list.Count; idx++ )
                if ( list[idx].ToString() == name )
                {
                    list.RemoveAt( idx );
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Searches a list by name to return the item if found.  If not found, returns null.
        /// deepCopy set to true will return a new copy; to return a reference.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="name"></param>
        /// <param name="deepCopy"></param>
        /// <returns></returns>
        public static T GetNamedListItem<T>( List<T> list, string name, bool deepCopy )
        {
            int at = GetNamedListItemIndex( list, name );
            if ( at == -1 )
                return default( T );
            // deepCopy returns the result of Clone. Otherwise the stored reference is returned. A
            // name that is not found gives default(T), which is null for reference types.
            if ( deepCopy )
                return list[at].Clone();
            else
                return list[at];
        }

        /// <summary>
        /// Searches tshe list for the named item, returning its index if found, otherwise -1.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static int GetNamedListItemIndex<T>( List<T> list, string name )
        {
            if ( name == null || name == "" )
                return -1;
            for ( int idx = 0; idx < list.Count; idx++ )
                if ( list[idx].ToString() == name )
                    return idx;
            return -1;
        }

        /// <summary>
        /// Returns the list item named by the selection in a combo box.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cb"></param>
        /// <param name="list"></param>
        /// <param name="deepCopy"></param>
        /// <returns></returns>
        public static T GetListItemFromComboName<T>( ComboBox cb, List<T> list, bool deepCopy )
        {
            string s = GetSelectedNameInComboBox( cb );
            return GetNamedListItem( list, s, deepCopy );
        }

        /// <summary>
        /// Returns the selected name in a combo box.
        /// </summary>
        /// <param name="cb"></param>
        /// <returns></returns>
        public static string GetSelectedNameInComboBox( ComboBox cb )
        {
            int idx = cb.SelectedIndex;
            // The cast requires string items. FillCombo only ever adds strings.
            if ( idx >= 0 )
                return (string)cb.Items[idx];
            else
                return "";
        }

        /// <summary>
        /// Sets a combo box selection to be the matching name.
        /// </summary>
        /// <param name="cb"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool	SelectNameInComboBox( ComboBox cb, string name)
        {
            // Every match is assigned, so the last one wins. No match leaves the selection
            // unchanged, and the method always returns true.
            for ( int idx = 0; idx < cb.Items.Count; idx++ )
                if ( ( string )cb.Items[idx] == name )
                    cb.SelectedIndex = idx;
            return true;
        }

        /// <summary>
        /// Fills the combo box with the given list of items.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cb"></param>
        /// <param name="list"></param>
        /// <param name="selIndex"></param>
        /// <param name="m_lock"></param>
        public static void	FillCombo<T>( ComboBox cb, List<T> list, int selIndex, ref bool m_lock)
        {
            // The current selection is remembered by name so it survives the refill. A matching
            // entry overrides selIndex. selIndex must be -1 or below list.Count, otherwise setting
            // SelectedIndex throws.
            string	s = GetSelectedNameInComboBox( cb );
            
            cb.Items.Clear();
            for ( int idx = 0; idx < list.Count; idx++ )
            {
                string	s2 = list[idx].ToString();
                cb.Items.Add( s2 );
                if ( s2 == s )
                    selIndex = idx;
            }
            if ( list.Count > 0 )
            {
                // m_lock is a ref to the caller's flag, so a SelectedIndexChanged handler that
                // reads that flag sees true during this programmatic change and can ignore it. The
                // previous value is restored afterwards, so nested calls keep an outer lock.
                bool	save = m_lock;
                m_lock = true;
                cb.SelectedIndex = selIndex;
                m_lock = save;
            }
            else
                cb.Text = "";
        }

        
        /// <summary>
        /// Builds a whole number to string using SI units.  8 characters is suggested width.
        /// </summary>
        /// <param name="timeVal"></param>
        /// <param name="timePeriod"></param>
        /// <returns></returns>
        public static string BuildTimeString( long timeVal, double timePeriod)
        {
            // This converts a count of periods to seconds before formatting. For example, 300
            // counts at 4e-9 gives 1.2e-6 s.
            return BuildTimeString(timeVal * timePeriod, timePeriod);
        }

        /// <summary>
        /// Builds a floating point number to string using SI units.  8 characters is suggested width.
        /// </summary>
        /// <param name="timeVal"></param>
        /// <param name="timePeriod"></param>
        /// <returns></returns>
        public static string BuildTimeString(double timeVal, double timePeriod)
        {
            string	s;

            // This rounds to the nearest multiple of timePeriod, so no digit finer than the
            // resolution is shown. For example, 1.234e-6 at a period of 1e-8 becomes (long)(123.4
            // + 0.5) = 123 periods, which is 1.23e-6.
            timeVal = (long)(timeVal / timePeriod + 0.5) * timePeriod;    // round to minimum resolution

            // The tier is chosen by the resolution and then by the magnitude. Finer periods print
            // more decimals, so the last digit shown matches timePeriod. For example, 1.2e-6 s at
            // a period of 4e-9 falls in the < 1e-6 tier and prints " 1.200 us".
            if ( timePeriod < 1e-10 )
            {
                if (Math.Abs(timeVal) < 1e-9)
                    s = string.Format("{0,3:0}", timeVal * 1e12) + " ps";
                else if (Math.Abs(timeVal) < 1e-6)
                    s = string.Format("{0,6:F3}", timeVal * 1e9) + " ns";
                else if (Math.Abs(timeVal) < 1e-3)
                    s = string.Format("{0,9:F6}", timeVal * 1e6) + " us";
                else if (Math.Abs(timeVal) < 1)
                    s = string.Format("{0,12:F9}", timeVal * 1e3) + " ms";
                else
                    s = string.Format("{0,15:F12}", timeVal) + " s";
            }
            else if (timePeriod < 1e-9)
            {
                if (Math.Abs(timeVal) < 1e-9)
                    s = string.Format("{0,3:0}", timeVal * 1e12) + " ps";
                else if (Math.Abs(timeVal) < 1e-6)
                    s = string.Format("{0,6:F1}", timeVal * 1e9) + " ns";
                else if (Math.Abs(timeVal) < 1e-3)
                    s = string.Format("{0,9:F4}", timeVal * 1e6) + " us";
                else if (Math.Abs(timeVal) < 1)
                    s = string.Format("{0,12:F7}", timeVal * 1e3) + " ms";
                else
                    s = string.Format("{0,15:F10}", timeVal) + " s";
            }
            else if (timePeriod < 1e-6)
            {
                if (Math.Abs(timeVal) < 1e-6)
                    s = string.Format("{0,3:F0}", timeVal * 1e9) + " ns";
                else if (Math.Abs(timeVal) < 1e-3)
                    s = string.Format("{0,6:F3}", timeVal * 1e6) + " us";
                else if (Math.Abs(timeVal) < 1)
                    s = string.Format("{0,9:F6}", timeVal * 1e3) + " ms";
                else
                    s = string.Format("{0,12:F9}", timeVal) + " s";
            }
            else if (timePeriod < 1e-3)
            {
                if (Math.Abs(timeVal) < 1e-3)
                    s = string.Format("{0,3:F0}", timeVal * 1e6) + " us";
                else if (Math.Abs(timeVal) < 1)
                    s = string.Format("{0,6:F3}", timeVal * 1e3) + " ms";
                else
                    s = string.Format("{0,9:F6}", timeVal) + " s";
            }
            else
            {
                if (Math.Abs(timeVal) < 1)
                    s = string.Format("{0,3:F0}", timeVal * 1e3) + " ms";
                else
                    s = string.Format("{0,6:F3}", timeVal) + " s";
            }
            return s;
        }

        /// <summary>
        /// Swaps two values.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="val1"></param>
        /// <param name="val2"></param>
        public static void Swap<T>(ref T val1, ref T val2)
        {
          T temp = val1;
          val1 = val2;
          val2 = temp; 
        }

        /// <summary>
        /// Swaps two values, if enable is true.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="val1"></param>
        /// <param name="val2"></param>
        /// <param name="enable"></param>
        public static void Swap<T>(ref T val1, ref T val2, bool enable)
        {
          if (enable) 
          { 
            T temp = val1;
            val1 = val2;
            val2 = temp; 
          }
        }

        /// <summary>
        /// Returns the index into this array of the minimum value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="vals"></param>
        /// <returns></returns>
        public static int MinInx<T>( T[] vals ) where T : IComparable
        {
            return MinInx<T>( vals, 0, vals.Length - 1 );
        }

        /// <summary>
        /// Returns the index into this array of the minimum value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="vals"></param>
        /// <param name="startInx"></param>
        /// <param name="endInx"></param>
        /// <returns></returns>
        public static int MinInx<T>( T[] vals, int startInx, int endInx ) where T : IComparable
        {
            int	minInx = 0;

            if ( startInx < 0 )
                startInx = 0;
            if ( endInx >= vals.Length-1)
                endInx = vals.Length-1;

            // The empty-array check must come before vals[startInx], which would throw on an empty
            // array. Clamping leaves endInx at -1 in that case.
            if ( vals.Length == 0 )
                return 0;

            T min = vals[startInx];
            minInx = startInx;
            for ( int iVal = startInx; iVal <= endInx; iVal++ )
                if ( min.CompareTo( vals[iVal] ) > 0 )
                {
                    min = vals[iVal];
                    minInx = iVal;
                }
            return minInx;
        }
        
        /// <summary>
        /// Builds the min value in an array.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="vals"></param>
        /// <returns></returns>
        public static T	Min<T>( T[] vals ) where T : IComparable
        {
            return Min<T>( vals, 0, vals.Length-1);
        }
        
        /// <summary>
        /// Builds the min value in an array segment.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="vals"></param>
        /// <param name="startInx"></param>
        /// <param name="endInx"></param>
        /// <returns></returns>
        public static T	Min<T>( T[] vals, int startInx, int endInx ) where T : IComparable
        {
            if ( startInx < 0 )
                startInx = 0;
            if ( endInx >= vals.Length-1)
                endInx = vals.Length-1;
            // An empty array throws here.
            T	min = vals[startInx];

            for ( int iVal = startInx; iVal <= endInx; iVal++ )
                if ( min.CompareTo( vals[iVal] ) > 0 )
                    min = vals[iVal];
            return min;
        }
        
        /// <summary>
        /// Builds the max value in an array.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="vals"></param>
        /// <returns></returns>
        public static T	Max<T>( T[] vals ) where T : IComparable
        {
            return Max<T>( vals, 0, vals.Length-1);
        }
        
        /// <summary>
        /// Builds the max value in an array segment.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="vals"></param>
        /// <param name="startInx"></param>
        /// <param name="endInx"></param>
        /// <returns></returns>
        public static T	Max<T>( T[] vals, int startInx, int endInx ) where T : IComparable
        {
            if ( startInx < 0 )
                startInx = 0;
            if ( endInx >= vals.Length-1)
                endInx = vals.Length-1;
            T	max = vals[startInx];

            for ( int iVal = startInx; iVal <= endInx; iVal++ )
                if ( max.CompareTo( vals[iVal] ) < 0 )
                    max = vals[iVal];
            return max;
        }
                        
        /// <summary>
        /// Builds the average of the given values.
        /// </summary>
        /// <param name="vals"></param>
        /// <returns></returns>
        public static double Avg( double[] vals )
        {
            if ( vals == null || vals.Length == 0 )
                return 0;

            double avg = 0;
            for ( int iVal = 0; iVal < vals.Length; iVal++ )
                avg += vals[iVal];
            // An empty or null array returns 0.
            avg = avg / vals.Length;
            return avg;
        }

        /// <summary>
        /// Returns the control that currently holds focus.
        /// </summary>
        /// <returns></returns>
        public static Control GetFocusControl()
        {
            Control c = null;
            IntPtr id = GetFocus();

            // GetFocus only sees focus in the calling thread's message queue, so this must run on
            // the UI thread. A focused window that is not a .NET control gives null.
            if ( id != IntPtr.Zero )
                c = Control.FromHandle( id );

            return c;
        }

        /// <summary>
        /// Builds a list of the given control.
        /// </summary>
        /// <param name="ctl"></param>
        /// <param name="ctlList"></param>
        public static void AddToControlList(Control ctl, List<Control> ctlList)
        {
            ctlList.Add(ctl);

            // MDI child forms are added here and then recurse through the Form branch below.
            if (ctl is MdiClient)
                foreach (Form f in (ctl as MdiClient).MdiChildren)
                    AddToControlList(f, ctlList);
            
            // A tab control's children are its TabPages, which the Panel test below then recurses
            // into.
            if (ctl is CustomTabControl)
                foreach (Control c in ctl.Controls)
                    AddToControlList(c, ctlList);

            // These tests use is, so subclasses such as FlowLayoutPanel also recurse. Containers
            // not listed here, a SplitContainer or UserControl for instance, are added, but their
            // children are not. Parents are always added before their children.
            if (ctl is Panel)
                foreach (Control c in ctl.Controls)
                    AddToControlList(c, ctlList);
            else if (ctl is TabPage)
                foreach (Control c in ctl.Controls)
                    AddToControlList(c, ctlList);
            else if (ctl is GroupBox)
                foreach (Control c in ctl.Controls)
                    AddToControlList(c, ctlList);
            else if (ctl is Form)
                foreach (Control c in ctl.Controls)
                    AddToControlList(c, ctlList);
        }

        public static List<Control> BuildControlList(Control.ControlCollection topLevelControls)
        {
            List<Control> ctlList = new List<Control>();
            foreach(Control c in topLevelControls)
                AddToControlList(c, ctlList);

            return ctlList;
        }

        /// <summary>
        /// Sets the button colors of a set of controls.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="bgClr"></param>
        /// <param name="fgClr"></param>
        public static void SetButtonColors(Control control, Color bgClr, Color fgClr)
        {
            List<Control> allCtlList = BuildControlList(control.Controls);

            foreach (Control c in allCtlList)
            {
                if (c is Button)
                {
                    c.BackColor = bgClr;
                    c.ForeColor = fgClr;
                }
            }
        }
        

        /// <summary>
        /// Sets a key down event for any textboxes found that allows the enter key to be the same as
        /// a tab key.
        /// </summary>
        /// <param name="control"></param>
        public static void SetDefaultTextBoxKeyDown(Control control)
        {
            List<Control> allCtlList = BuildControlList(control.Controls);

            foreach (Control c in allCtlList)
            {
                if (c is TextBox)
                {
                    (c as TextBox).KeyDown += new KeyEventHandler(TextBox_KeyDown);
                }
            }
        }
        
        /// <summary>
        /// An event method for textbox key press.  Allows the text box to behave as though tab while not
        /// in multiline mode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (e.KeyCode == Keys.Return)
            {   //Pressing the return key in the textbox is the same as tab key.
                // The arguments are forward, tab stops only, nested and wrap. Multiline is not
                // tested, so a multiline box also moves focus on Enter.
                tb.Parent.SelectNextControl(tb, true, true, false, true);
            }
        }        

        /// <summary>
        /// Sets the control colors of the given control to the given foreground and background colors.
        /// Also sets buttons to the given colors.
        /// </summary>
        /// <param name="mainCtl"></param>
        /// <param name="ctlBgColor"></param>
        /// <param name="ctlFgColor"></param>
        /// <param name="buttonBgColor"></param>
        /// <param name="buttonFgColor"></param>
        public static void SetControlColors(Control mainCtl, Color ctlBgColor, Color ctlFgColor, Color buttonBgColor, Color buttonFgColor)
        {
            mainCtl.BackColor = ctlBgColor;
            mainCtl.ForeColor = ctlFgColor;

            List<Control> allCtlList = BuildControlList(mainCtl.Controls);

            foreach (Control c in allCtlList)
            {
                if (c is Button)
                {
                    c.BackColor = buttonBgColor;
                    c.ForeColor = buttonFgColor;
                }
                // BuildControlList already includes nested children, so this recursion visits some
                // controls twice and sets the same colours again.
                if (c is Panel || c is Form)
                {
                    SetControlColors(c, ctlBgColor, ctlFgColor, buttonBgColor, buttonFgColor);
                }
            }
        }

        /// <summary>
        /// Returns the number of characters that are displayable in a given textbox.
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="tb"></param>
        /// <returns></returns>
        public static int TxtBoxCharsVisible(string txt, TextBox tb)
        {
            // Reading tb.Handle forces the window handle to be created if it does not exist yet.
            Graphics g = Graphics.FromHwnd(tb.Handle);

            // The 4 pixels allow for the border and inner margin.
            int actualTxtBoxWidth = tb.Width - 4;

            int txtWidthEst = txt.Length;
            if (txtWidthEst == 0) { g.Dispose(); return 0; }

            SizeF txtWidth = g.MeasureString(txt.Substring(0, txtWidthEst), tb.Font);
            if(txtWidth.Width != 0)
                txtWidthEst = (int)(txtWidthEst * (actualTxtBoxWidth / txtWidth.Width));
            // When the whole text fits with room to spare, the scaled guess is returned as is, so
            // the result can exceed txt.Length.
            if (txtWidthEst > txt.Length)
            {
                g.Dispose();
                return txtWidthEst;
            }

            txtWidth = g.MeasureString(txt.Substring(0, txtWidthEst), tb.Font);
            if (txtWidth.Width < actualTxtBoxWidth)
            {
                while (txtWidth.Width < actualTxtBoxWidth && txtWidthEst < txt.Length - 1)
                {
                    txtWidthEst++;
                    txtWidth = g.MeasureString(txt.Substring(0, txtWidthEst), tb.Font);

                    if (txtWidth.Width > actualTxtBoxWidth)
                        break;
                }
            }
            else
            {
                while (txtWidth.Width > actualTxtBoxWidth && txtWidthEst > 1)
                {
                    txtWidthEst--;
                    txtWidth = g.MeasureString(txt.Substring(0, txtWidthEst), tb.Font);

                    if (txtWidth.Width < actualTxtBoxWidth)
                        break;
                }
            }
            g.Dispose();
            return txtWidthEst;
        }

        #region object.IsEqual

        public static bool IsEqual(decimal var, decimal val, int bitsPrecision)
        {
            decimal diff;
            
            if(val == ((decimal)0.0))
                diff = Math.Abs(var);
            else
                diff = Math.Abs((var - val) / val);
            
            // This compares the relative difference against 2^-bitsPrecision, or the absolute
            // difference when val is 0. For example, with bitsPrecision 10 and val 1000, var
            // 1000.5 gives 0.0005 * 1024 = 0.512, which truncates to 0 and means equal. var 1001
            // gives 1.024, which means not equal. bitsPrecision must stay below 31, because 1 <<
            // bitsPrecision is an int shift. In this decimal version, a product too large for int
            // makes the cast throw OverflowException.
            return ((int)(diff * (1 << bitsPrecision)) == 0);

        }

        public static bool IsEqual(double var, double val, int bitsPrecision)
        {
            double diff;
            
            if(val == 0.0)
                diff = Math.Abs(var);
            else
                diff = Math.Abs((var - val) / val);
            
            // This follows the same rule as the decimal overload. Here the double-to-int cast does
            // not throw on large differences.
            return ((int)(diff * (1 << bitsPrecision)) == 0);
        }
        #endregion

        #region Clip val to min/max

        /// <summary>
        /// Clips val to the min/max values.  Assumes the min/max values are correct.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool Clip<T>( T min, T max, ref T val ) where T : IComparable
        {
            // For double, NaN compares below everything, so a NaN is clipped to min.
            if ( val.CompareTo( min ) < 0 )
            {
                val = min;
                return true;
            }
            else if ( val.CompareTo( max ) > 0 )
            {
                val = max;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clips val to the min/max values.  Assumes the min/max values are correct.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static T ClipVal<T>( T min, T max, T val ) where T : IComparable
        {
            if ( val.CompareTo( min ) < 0 )
                return min;
            else if ( val.CompareTo( max ) > 0 )
                return max;
            return val;
        }

        /// <summary>
        /// Returns if val is within min/max range inclusive.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool InRange<T>( T min, T max, T val ) where T : IComparable
        {
            // Bounds are inclusive. NaN is reported out of range.
            if ( val.CompareTo( min ) < 0 )
                return false;
            else if ( val.CompareTo( max ) > 0 )
                return false;
            return true;
        }
        #endregion

        #region data pack routines

        public static void AssignWord(byte[] data, int dataOff, uint word)
        {
            // The word is written little-endian, so 0x12345678 becomes 78 56 34 12. If the 4 bytes
            // would not fit, nothing is written and no error is raised.
            if ( dataOff + 4 <= data.Length )
                for ( int i = dataOff; i < dataOff + 4; i++ )
                {
                    data[i] = (byte)( word & 0xFF );
                    word >>= 8;
                }
        }

        /// <summary>
        /// Returns an unsigned mask with the low "bits" bits set.
        /// </summary>
        /// <param name="bits"></param>
        /// <returns></returns>
        public static ulong ULMask(int bits)
        {
            // A shift count on ulong is taken modulo 64, so 1ul << 64 would be 1 and the mask
            // would come out 0. For example, ULMask(12) = 0xFFF.
            if(bits == 64)
                return 0xFFFFFFFFFFFFFFFF;
            return (1ul << bits) - 1;
        }
        /// <summary>
        /// Returns a signed mask with the low "bits" bits set.
        /// </summary>
        /// <param name="bits"></param>
        /// <returns></returns>
        public static long LMask(int bits)
        {
            // bits = 64 yields long.MaxValue, which has 63 bits set, because a signed long cannot
            // have all 64 bits positive.
            if(bits == 64)
                return 0x7FFFFFFFFFFFFFFF;
            return (1L << bits) - 1;
        }

        public static int IMask(int bits)
        {
            // This keeps the low 32 bits, so IMask(32) is -1 with every bit set.
            return (int)LMask( bits );
        }

        public static uint UIMask(int bits)
        {
            return (uint)ULMask( bits );
        }

        /// <summary>
        /// Ensures the result of mod is >= 0.
        /// </summary>
        /// <param name="val"></param>
        /// <param name="mod"></param>
        /// <returns></returns>
        public static int Mod(int val, int mod)
        {
            // For mod > 0 the result lies in [0, mod). For example, Mod(-7, 3) gives -1 from %,
            // and 3 + -1 = 2. A mod of 0 throws DivideByZeroException.
            val %= mod;
            if ( val >= 0 )
                return val;
            return mod + val;
        }

        /// <summary>
        /// Extracts the bit value located at dataOff / bitOff.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataOff"></param>
        /// <param name="bitOff"></param>
        /// <returns></returns>
        public static int ExtractBit(byte[] data, int dataOff, int bitOff)
        {
            // bitOff may exceed 7 and runs on into later bytes. For example, dataOff 2 and bitOff
            // 11 give absolute bit 27, which is bit 3 of data[3]. A position past the end returns
            // 0 instead of throwing.
            int b = (dataOff << 3) + bitOff;
            if ( ( b >> 3 ) >= data.Length )
                return 0;
            return ( data[b >> 3] >> ( b & 0x7 ) ) & 0x01;
        }

        /// <summary>
        /// Returns a bit from the given word array and bit offset.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataOff"></param>
        /// <param name="bitOff"></param>
        /// <returns></returns>
        public static int ExtractBit( uint[] data, int dataOff, int bitOff )
        {
            // This uses 32 bits per element. For example, dataOff 0 and bitOff 40 read bit 8 of
            // data[1].
            int b = ( dataOff << 5 ) + bitOff;
            if ( ( b >> 5 ) >= data.Length )
                return 0;
            return (int)(( data[b >> 5] >> ( b & 0x1F ) ) & 1);
        }

        /// <summary>
        /// Extracts a 4 byte word.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataOff"></param>
        /// <returns></returns>
        public static uint ExtractWord(byte[] data, int dataOff)
        {
            // The word is read little-endian with no bounds check, so an offset within 3 bytes of
            // the end throws.
            return data[dataOff + 0] | ( (uint)data[dataOff + 1] << 8 ) | ( (uint)data[dataOff + 2] << 16 ) | ( (uint)data[dataOff + 3] << 24 );
        }

        /// <summary>
        /// Extracts two 4 byte words assuming it's little endian (what we assume).
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataOff"></param>
        /// <returns></returns>
        public static ulong	ExtractUInt64( byte[] data, int dataOff)
        {
            uint  lsw = ExtractWord( data, dataOff );
            uint  msw = ExtractWord( data, dataOff + 4 );
            // The low word comes first, matching ExtractWord's byte order.
            return lsw + ((ulong)msw << 32);
        }
        
        /// <summary>
        /// Extracts a field from a block.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataOff"></param>
        /// <param name="bitStart"></param>
        /// <param name="bitEnd"></param>
        /// <returns></returns>
        public static uint ExtractField(byte[] data, int dataOff, int bitStart, int bitEnd)
        {
            uint val = 0;
            int i = 0;
            // Bit positions are absolute: byte offset times 8 plus bitStart/bitEnd, both
            // inclusive. Bits are packed least significant first. For example, data { 0xB4 } with
            // bits 2..5 gives 1 + 0 + 4 + 8 = 13 (0xD). Only the end byte is range-checked, and
            // out-of-range returns 0. The field must be at most 32 bits wide, because the uint
            // result and the shift by i cannot hold more.
            int n = ( dataOff << 3 ) + bitStart;
            int m = ( dataOff << 3 ) + bitEnd;
            if ( ( m >> 3 ) >= data.Length )
                return 0;
            while (n <= m)
            {
                uint b;

                b = (uint)((data[n >> 3] >> ( n & 0x7 )) & 0x01);
                val |= b << i++;
                n++;
            }
            return val;
        }

        /// <summary>
        /// Extracts a field from a block.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataOff"></param>
        /// <param name="bitStart"></param>
        /// <param name="bitEnd"></param>
        /// <returns></returns>
        public static uint ExtractField( uint[] data, int dataOff, int bitStart, int bitEnd )
        {
            uint	val = 0;
            int		i = 0;
            // Same layout as the byte version, with 32 bits per element. For example, dataOff 1
            // and bitStart 3 start at absolute bit 35, which is bit 3 of data[1].
            int		n = ( dataOff << 5 ) + bitStart;
            int		m = ( dataOff << 5 ) + bitEnd;
            if ( ( m >> 5 ) >= data.Length )
                return 0;
            while ( n <= m )
            {
                uint	b;

                b = ( data[n >> 5] >> ( n & 0x1F ) ) & 0x01;
                val |= b << i++;
                n++;
            }
            return val;
        }

        /// <summary>
        /// Extracts a field from a block.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataOff"></param>
        /// <param name="bitStart"></param>
        /// <param name="bitEnd"></param>
        /// <returns></returns>
        public static uint ExtractField( ulong[] data, int dataOff, int bitStart, int bitEnd )
        {
            uint	val = 0;
            int		i = 0;
            int		n = ( dataOff << 6 ) + bitStart;
            int		m = ( dataOff << 6 ) + bitEnd;
            // This overload alone rejects a negative or reversed range, returning 0.
            if ( bitStart < 0 || bitStart > bitEnd )
                return 0;
            if ( ( m >> 6 ) >= data.Length )
                return 0;
            while ( n <= m )
            {
                uint	b;

                b = (uint)( ( data[n >> 6] >> ( n & 0x3F ) ) & 0x01 );
                val |= b << i++;
                n++;
            }
            return val;
        }

        /// <summary>
        /// Given a list of bits returns a compiled value.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataOff"></param>
        /// <param name="bits"></param>
        /// <returns></returns>
        public static uint ExtractField( byte[] data, int dataOff, List<int> bits )
        {
            uint val = 0;

            for(int i = 0; i < bits.Count; i++)
            {
                // bits[i] names the source bit that lands in result bit i, so the list order sets
                // the output order. For example, bits { 7, 0 } puts bit 7 in result bit 0 and bit
                // 0 in result bit 1. There is no bounds check, so a position past the array
                // throws.
                int n = ( dataOff << 3 ) + bits[i];   // absolute bit position
                uint b;

                b = (uint)( ( data[n >> 3] >> ( n & 0x7 ) ) & 0x01 );
                val |= b << i;
            }              
            return val;
        }

        /// <summary>
        /// Returns a System.Double by unpacking it from a block.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataOff"></param>
        /// <returns></returns>
        public static double UnpackDouble(byte[] data, int dataOff)
        {
            // BitConverter uses the machine's byte order, which is little-endian on Windows x86
            // and x64, so these match ExtractWord and AssignWord.
            return BitConverter.ToDouble(data, dataOff);
        }
        public static float UnpackSingle(byte[] data, int dataOff)
        {
            return BitConverter.ToSingle(data, dataOff);
        }
        public static int UnpackInt32(byte[] data, int dataOff)
        {
            return BitConverter.ToInt32(data, dataOff);
        }
        public static uint UnpackUInt32(byte[] data, int dataOff)
        {
            return BitConverter.ToUInt32(data, dataOff);
        }
        public static long UnpackInt64(byte[] data, int dataOff)
        {
            return BitConverter.ToInt64(data, dataOff);
        }
        public static ulong UnpackUInt64(byte[] data, int dataOff)
        {
            return BitConverter.ToUInt64(data, dataOff);
        }

        /// <summary>
        /// Packs a value into a block.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataOff"></param>
        /// <param name="val"></param>
        public static void PackDouble(byte[] data, int dataOff, double val)
        {
            byte[] temp;
            temp = BitConverter.GetBytes(val);
            // Array.Copy throws if the value does not fit at dataOff. AssignWord skips silently in
            // that case instead.
            Array.Copy(temp, 0, data, dataOff, temp.Length);
        }
        public static void PackSingle(byte[] data, int dataOff, float val)
        {
            byte[] temp;
            temp = BitConverter.GetBytes(val);
            Array.Copy(temp, 0, data, dataOff, temp.Length);
        }
        public static void PackInt32(byte[] data, int dataOff, int val)
        {
            byte[] temp;
            temp = BitConverter.GetBytes(val);
            Array.Copy(temp, 0, data, dataOff, temp.Length);
        }
        public static void PackUInt32(byte[] data, int dataOff, uint val)
        {
            byte[] temp;
            temp = BitConverter.GetBytes(val);
            Array.Copy(temp, 0, data, dataOff, temp.Length);
        }
        public static void PackInt64(byte[] data, int dataOff, long val)
        {
            byte[] temp;
            temp = BitConverter.GetBytes(val);
            Array.Copy(temp, 0, data, dataOff, temp.Length);
        }
        public static void PackUInt64(byte[] data, int dataOff, ulong val)
        {
            byte[] temp;
            temp = BitConverter.GetBytes(val);
            Array.Copy(temp, 0, data, dataOff, temp.Length);
        }
        #endregion

        /// <summary>
        /// Returns the type of a field within an object by name.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static Type GetFieldTypeInClass( object o, string fieldName )
        {
            try
            {
                // Only fields declared on the runtime type are visible, including its private
                // ones; private fields of base classes are not. A missing field leaves fi null,
                // which is caught and reported as null.
                FieldInfo fi = o.GetType().GetField( fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
                return fi.FieldType;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the value of a field by name in the given object.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldVal"></param>
        /// <returns></returns>
        public static int SetFieldValueInClass( object o, string fieldName, object fieldVal )
        {
            try
            {
                // A missing field or a value of the wrong type is caught and reported as -1.
                FieldInfo fi = o.GetType().GetField( fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
                fi.SetValue( o, fieldVal );
                return 0;
            }
            catch
            {
                return -1;
            }
        }
               
        /// <summary>
        /// Given an object, finds a field value by name within that object.  val is a ref type, so
        /// we cannot overload like this - we cannot use the var as the return value since both var
        /// and bool must be the return.
        /// </summary>
        /// <param name="inst"></param>
        /// <param name="valName"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool FindFieldValueInClass( object inst, string valName, ref object val)
        {
            FieldInfo[] fis = inst.GetType().GetFields();
            foreach ( FieldInfo fi in fis )
            {
                // Names match case-insensitively, but only public fields are searched, static ones
                // included.
                if ( fi.Name.ToUpper() == valName.ToUpper() )
                {
                    val = fi.GetValue( inst );
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the field variable of a const int field by value.
        /// </summary>
        /// <param name="inst"></param>
        /// <param name="val"></param>
        /// <param name="valName"></param>
        /// <returns></returns>
        public static bool FindIntFieldNameInClass( object inst, int val, ref string valName )
        {
            FieldInfo[] fis = inst.GetType().GetFields();
            foreach ( FieldInfo fi in fis )
            {
                try
                {
                    // Only const fields are considered (Literal), and their value is read without
                    // needing the instance. When several share a value, the first one GetFields
                    // returns wins.
                    if ( (fi.Attributes & FieldAttributes.Literal) == 0 )
                        continue;
                    if ( fi.FieldType != typeof( int ) )
                        continue;
                    if ( (int)fi.GetValue( inst ) == val )
                    {
                        valName = fi.Name;
                        return true;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Given an object, finds a property value by name within that object.  val is a ref type, so
        /// we cannot overload like this - we cannot use the var as the return value since both var
        /// and bool must be the return.
        /// </summary>
        /// <param name="inst"></param>
        /// <param name="valName"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool FindPropertyValueInClass( object inst, string valName, ref object val )
        {
            PropertyInfo[] pis = inst.GetType().GetProperties();
            foreach ( PropertyInfo pi in pis )
            {
                // Names match case-insensitively among public properties. An indexed property
                // would throw when passed null for its index arguments.
                if ( pi.Name.ToUpper() == valName.ToUpper() )
                {
                    val = pi.GetValue( inst, null );
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the current method name using reflection as well as the file name and line number.
        /// This is a runtime calculation only.
        /// </summary>
        /// <returns></returns>
        public String	GetCurrentMethodName()
        {
            StackTrace	st = new StackTrace( true );
            // Frame 0 is this method, so frame 1 is its caller.
            StackFrame	sf = st.GetFrames()[1];
            string	n = sf.GetMethod().Name;
            string	m = sf.GetMethod().DeclaringType.Name;
            string	fname;
            int		idx;
            int		lineNum;

            idx = n.IndexOf('(');
            if ( idx > 0 )      // ignore the underlying parameter list
                n = n.Substring( 0, idx );

            // File name and line number come from debug symbols. Without a PDB, GetFileName
            // returns null and this line throws.
            fname = sf.GetFileName();
            idx = fname.LastIndexOf('\\');
            if ( idx > 0 )
                fname = fname.Substring( idx + 1, fname.Length - idx - 1 );

            lineNum = sf.GetFileLineNumber();

            return m + "." + n + " (" + fname + ", line " + lineNum + ")";
        }

        /// <summary>
        /// Parse a list of integers formatted in ascii but in a different radix.  Allows
        /// trailing d, h, or b for selecting the radix and handles int default radix result mismatch.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="errBase"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public static int ParseByteRadixList(string s, string errBase, out byte[] list)
        {
            return ParseByteRadixList( s, errBase, 10, out list );
        }

        public static int ParseByteRadixList(string txt, string errBase, int defRadix, out byte[] list)
        {
            string[] ary = FileIO.SplitLineIntoTokens(txt, false);
            list = new byte[ary.Length];
            for (int i = 0; i < ary.Length; i++)
            {
                int val = 0, radix = 0;
                if (ParseIntRadix(ary[i], 0, defRadix, ref val, ref radix) == false)
                {
                    ERR.m_errorCode = -305;
                    ERR.m_errorMsg = errBase + "Can't parse value: " + ary[i];
                    // On failure, list is cut to the values parsed so far, so the caller still
                    // gets the valid prefix along with the error code in ERR.
                    Array.Resize( ref list, i );
                    return ERR.m_errorCode;
                }
                // The value is range-checked after parsing as int, so "FFh" (255) is accepted and
                // "100h" (256) is rejected. "FFFFFFFFh" parses to -1 and is rejected.
                if (val < 0 || val > 255)
                {
                    ERR.m_errorCode = -192;
                    ERR.m_errorMsg = errBase + "Parsed value out of range (" + ary[i] + ")";
                    Array.Resize( ref list, i );
                    return ERR.m_errorCode;
                }
                list[i] = (byte)val;
            }
            return 0;
        }
        public static int ParseIntRadixList( string s, string errBase, out int[] list )
        {
            return ParseIntRadixList( s, errBase, 10, 0, -1, out list );
        }
        /// <summary>
        /// Parse a list of integers formatted in ascii but in a different radix.  Allows
        /// trailing d, h, or b for selecting the radix and handles int default radix result mismatch.
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="errBase"></param>
        /// <param name="defRadix"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public static int ParseIntRadixList(string txt, string errBase, int defRadix, out int[] list)
        {
            return ParseIntRadixList( txt, errBase, defRadix, 0, -1, out list );
        }

        public static int ParseIntRadixList(string txt, string errBase, int defRadix, int minVal, int maxVal, out int[] list)
        {
            string[] ary = FileIO.SplitLineIntoTokens(txt, false);
            // With the defaults minVal 0 and maxVal -1, maxVal is below minVal, which turns the
            // range check off.
            bool b_checkRange = ( maxVal >= minVal );

            list = new int[ary.Length];
            for (int i = 0; i < ary.Length; i++)
            {
                int val = 0, radix = 0;
                if (ParseIntRadix(ary[i], 0, defRadix, ref val, ref radix) == false)
                {
                    ERR.m_errorCode = -305;
                    ERR.m_errorMsg = errBase + "Can't parse value: " + ary[i];
                    Array.Resize( ref list, i );
                    return ERR.m_errorCode;
                }
                if ( b_checkRange )
                {
                    if ( val < minVal || val > maxVal )
                    {
                        ERR.m_errorCode = -192;
                        ERR.m_errorMsg = errBase + "Parsed value out of range (" + ary[i] + ")";
                        Array.Resize( ref list, i );
                        return ERR.m_errorCode;
                    }
                }
                list[i] = val;
            }
            return 0;
        }

        /// <summary>
        /// Parse a numeric token into double.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseDouble(string token, ref double val)
        {
            if(token == null || token.Trim() == "")
                return false;
            try
            {
                val = Convert.ToDouble(token.Trim());
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parse a numeric token into double.  If fails, defVal is put in val and it returns false;
        /// </summary>
        /// <param name="token"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseDouble(string token, double defVal, ref double val)
        {
            val = defVal;
            return ParseDouble(token, ref val);
        }

        /// <summary>
        /// Parse a numeric token into double with a unit power/scale (so can turn 2K into 2000.0 for instance).
        /// If fails, defVal is put in val and it returns false.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="scale"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseDouble(string token, double defVal, double scale, ref double val)
        {
            if(ParseDouble(token, defVal, ref val) == true)
            {
                // Only a successful parse is scaled. On failure val is the unscaled defVal. For
                // example, "2" with scale 1000 gives 2000.
                val = val * scale;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parse a numeric token into double checking range.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseDoubleRange(string token, double min, double max, ref double val)
        {
            // On a parse failure val holds min. When the parse succeeds but the value is out of
            // range, val keeps that out-of-range value and false is returned.
            return ParseDouble(token, min, ref val) && InRange<double>( min, max, val );
        }

        /// <summary>
        /// Parse a numeric token into double will clipping to value to be within range (if necessary).
        /// </summary>
        /// <param name="token"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseDoubleClip(string token, double min, double max, ref double val)
        {
            // A successful parse always returns true, even when the value had to be clipped. An
            // input of "NaN" ends up as min.
            if(ParseDouble(token, min, ref val))
            {
                Clip<double>( min, max, ref val );
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parse a numeric token into double - no error is returned and defVal is used if there is an error.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="defVal"></param>
        /// <returns></returns>
        public static double ParseDoubleRet(string token, double defVal, double scale)
        {
            double val = defVal;
            ParseDouble(token, defVal, scale, ref val);
            return val;
        }
        public static double ParseDoubleRet(string token, double defVal )
        {
            double val = defVal;
            ParseDouble( token, ref val );
            // A failed parse leaves val unchanged, so defVal comes back.
            return val;
        }

        /// <summary>
        /// Parse a numeric token into decimal.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseDecimal( string token, ref decimal val )
        {
            if ( token == null || token.Trim() == "" )
                return false;
            try
            {
                // Decimal parsing uses the current culture and, unlike ParseDouble, rejects
                // exponent form such as 1e3.
                val = Convert.ToDecimal( token.Trim() );
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parse a numeric token into decimal.  If fails, defVal is put in val and it returns false;
        /// </summary>
        /// <param name="token"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseDecimal( string token, decimal defVal, ref decimal val )
        {
            val = defVal;
            return ParseDecimal( token, ref val );
        }

        /// <summary>
        /// Parse a numeric token into decimal with a unit power/scale (so can turn 2K into 2000.0 for instance).
        /// If fails, defVal is put in val and it returns false.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="scale"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseDecimal( string token, decimal defVal, decimal scale, ref decimal val )
        {
            val = defVal;
            if ( ParseDecimal( token, ref val ) == true )
            {
                val = val * scale;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parse a numeric token into decimal checking range.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseDecimalRange( string token, decimal min, decimal max, ref decimal val )
        {
            // This has the same failure states as ParseDoubleRange.
            return ParseDecimal( token, min, ref val ) && InRange<decimal>( min, max, val );
        }

        /// <summary>
        /// Parse a numeric token into decimal will clipping to value to be within range (if necessary).
        /// </summary>
        /// <param name="token"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseDecimalClip( string token, decimal min, decimal max, ref decimal val )
        {
            if ( ParseDecimal( token, min, ref val ) )
            {
                Clip<decimal>( min, max, ref val );
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parse a numeric token into decimal - no error is returned and defVal is used if there is an error.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="defVal"></param>
        /// <returns></returns>
        public static decimal ParseDecimalRet( string token, decimal defVal, decimal scale )
        {
            decimal val = defVal;
            ParseDecimal( token, defVal, scale, ref val );
            return val;
        }
        public static decimal ParseDecimalRet( string token, decimal defVal )
        {
            decimal val = defVal;
            ParseDecimal( token, ref val );
            return val;
        }

        /// <summary>
        /// Parse a boolean token into bool.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool	ParseBool(string token, ref bool val)
        {
            if(token == null || token.Trim() == "")
                return false;

            try
            {
                // Convert.ToBoolean accepts only "True" or "False", in any case. "1" and "0" fail.
                val = Convert.ToBoolean(token.Trim());
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parse a bool token into bool - no error is returned and defVal is used if there is an error.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="defVal"></param>
        /// <returns></returns>
        public static bool ParseBoolRet(string token, bool defVal)
        {
            bool val = defVal;
            ParseBool(token, ref val);
            return val;
        }

        public static bool ParseInt(string token, ref int val)
        {
            if ( token == null || token.Trim() == "" )
                return false;
            try
            {
                // Only plain decimal is accepted here. Radix suffixes need ParseIntRadix.
                val = Convert.ToInt32( token.Trim() );
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parse a numeric token into int.  If fails, defVal is put in val and it returns false;
        /// </summary>
        /// <param name="token"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseInt(string token, int defVal, ref int val)
        {
            // defVal is applied only after a failure, so a successful parse never passes through
            // defVal.
            bool success = ParseInt( token, ref val );
            if ( !success )
                val = defVal;
            return success;
        }

        /// <summary>
        /// Parse a numeric token into int checking range.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseIntRange(string token, int min, int max, ref int val)
        {
            // This has the same failure states as ParseDoubleRange.
            return ParseInt( token, min, ref val ) && InRange<int>( min, max, val );
        }

        /// <summary>
        /// Parse a numeric token into int will clipping to value to be within range (if necessary).
        /// </summary>
        /// <param name="token"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseIntClip(string token, int min, int max, ref int val)
        {
            if ( ParseInt( token, min, ref val ) )
            {
                Clip<int>( min, max, ref val );
                return true;
            }
            return false;
        }

        public static int ParseIntRet( string token, int defVal )
        {
            int val = defVal;
            // The one-argument ParseInt leaves val untouched on failure, so defVal is returned.
            ParseInt( token, ref val );
            return val;
        }

        /// <summary>
        /// Parse an integer formatted in ascii but in a different radix.  Allows
        /// trailing d, h, or b for selecting the radix and handles int default radix result mismatch.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseIntRadix(string token, ref int val)
        {
            int dummy = 0;
            // defVal 0 means a failed parse sets val to 0. The radix that was used is discarded.
            return ParseIntRadix(token, 0, ref val, ref dummy);
        }

        /// <summary>
        /// Parse an integer formatted in ascii but in a different radix.  Allows
        /// trailing d, h, or b for selecting the radix and handles int default radix result mismatch.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="defVal"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseIntRadix(string token, int defVal, ref int val)
        {
            int dummy = 0;
            return ParseIntRadix(token, defVal, ref val, ref dummy);
        }

        /// <summary>
        /// Parse an integer formatted in ascii but in a different radix.  Allows
        /// trailing d, h, or b for selecting the radix and handles int default radix result mismatch.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="defVal"></param>
        /// <param name="val"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool ParseIntRadix(string token, int defVal, ref int val, ref int b)
        {
            return ParseIntRadix( token, defVal, 10, ref val, ref b );
        }
        /// <summary>
        /// Parse an integer formatted in ascii but in a different radix.  Allows
        /// trailing d, h, or b for selecting the radix and handles int default radix result mismatch.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="defVal"></param>
        /// <param name="defRadix"></param>
        /// <param name="val"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool ParseIntRadix(string token, int defVal, int defRadix, ref int val, ref int b)
        {
            string st;
            if(token == null || token.Trim() == "")
            {
                val = defVal;
                return false;
            }
            string		stmp = token.Trim();
            if(stmp.Length == 0)
            {
                val = defVal;
                return false;
            }

            // A trailing d, h or b is always taken as the radix suffix, even when defRadix is 16.
            // So with defRadix 16, "1D" parses as decimal 1, and "AB" is read as binary "A" and
            // fails. To force hex, append h, as in "ABh".
            char last = stmp[stmp.Length-1];
            string first = stmp.Substring( 0, stmp.Length-1 );

            if (last == 'd' || last == 'D')
            {
                b = 10;
                st = first;
            }
            else if (last == 'h' || last == 'H')
            {
                b = 16;
                st = first;
            }
            else if (last == 'b' || last == 'B')
            {
                b = 2;
                st = first;
            }
            else
            {
                b = defRadix;
                st = stmp;
            }
            try
            {
                // Convert.ToInt32 accepts only bases 2, 8, 10 and 16, so any other defRadix throws
                // and lands in the catch with val = defVal. In base 16 the value is taken as two's
                // complement: "FFFFFFFFh" gives -1, and a leading "0x" is accepted.
                val = Convert.ToInt32( st, b );
                return true;
            }
            catch
            {
                val = defVal;
                return false;
            }
        }

        /// <summary>
        /// Parse a list of integers formatted in ascii but in a different radix.  Allows
        /// trailing d, h, or b for selecting the radix and handles int default radix result mismatch.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="errBase"></param>
        /// <param name="defRadix"></param>
        /// <param name="vals"></param>
        /// <returns></returns>
        public static int ParseIntList( string s, string errBase, int defRadix, ref int[] vals )
        {
            int defaultRadix2 = 0;
            string[] toks = null;
            char[] delim = new char[] { ' ', '\t', ',' };
            if(s == null)
            {
                vals = new int[0];
                return 0;
            }
            // Tokens are separated by spaces, tabs or commas, and repeated separators are ignored.
            // A null string gives an empty array and returns 0.
            toks = s.Split(delim, StringSplitOptions.RemoveEmptyEntries);

            vals = new int[toks.Length];
            for ( int iTok = 0; iTok < toks.Length; iTok++ )
                if ( ParseIntRadix( toks[iTok], 0, defRadix, ref vals[iTok], ref defaultRadix2 ) == false )
                {
                    ERR.m_errorMsg = errBase + " (position: " + (iTok + 1) + " value: " + toks[iTok] + ")";
                    ERR.m_errorCode = -1;
                    return ERR.m_errorCode;
                }
            return 0;
        }

        /// <summary>
        /// Parse an uint formatted in ascii but in a different radix.  Allows
        /// trailing d, h, or b for selecting the radix and handles int default radix result mismatch.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseUIntRadix(string token, ref uint val)
        {
            int dummy = 0;
            return ParseUIntRadix(token, 0, ref val, ref dummy);
        }

        /// <summary>
        /// Parse an uint formatted in ascii but in a different radix.  Allows
        /// trailing d, h, or b for selecting the radix and handles int default radix result mismatch.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="defVal"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseUIntRadix(string token, uint defVal, ref uint val)
        {
            int dummy = 0;
            return ParseUIntRadix(token, defVal, ref val, ref dummy);
        }

        /// <summary>
        /// Parse an uint formatted in ascii but in a different radix.  Allows
        /// trailing d, h, or b for selecting the radix and handles int default radix result mismatch.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="defVal"></param>
        /// <param name="val"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool ParseUIntRadix(string token, uint defVal, ref uint val, ref int b)
        {
            return ParseUIntRadix( token, defVal, 10, ref val, ref b );
        }
        /// <summary>
        /// Parse an uint formatted in ascii but in a different radix.  Allows
        /// trailing d, h, or b for selecting the radix and handles int default radix result mismatch.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="defVal"></param>
        /// <param name="defRadix"></param>
        /// <param name="val"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool ParseUIntRadix(string token, uint defVal, int defRadix, ref uint val, ref int b)
        {
            string st;
            if(token == null || token.Trim() == "")
            {
                val = defVal;
                return false;
            }
            string		stmp = token.Trim();
            if(stmp.Length == 0)
            {
                val = defVal;
                return false;
            }

            char last = stmp[stmp.Length-1];
            string first = stmp.Substring( 0, stmp.Length-1 );

            if (last == 'd' || last == 'D')
            {
                b = 10;
                st = first;
            }
            else if (last == 'h' || last == 'H')
            {
                b = 16;
                st = first;
            }
            else if (last == 'b' || last == 'B')
            {
                b = 2;
                st = first;
            }
            else
            {
                b = defRadix;
                st = stmp;
            }
            try
            {
                val = Convert.ToUInt32( st, b );
                return true;
            }
            catch
            {
                val = defVal;
                return false;
            }
        }

        /// <summary>
        /// Parse an integer formatted in ascii but in a different radix.  Allows
        /// trailing d, h, or b for selecting the radix and handles int default radix result mismatch.
        /// Same as ParseIntRadix except tokens can have an 'x' for don't care - just clocks the state machine.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="defVal"></param>
        /// <param name="val"></param>
        /// <param name="b"></param>
        /// <param name="mask"></param>
        /// <returns></returns>
        public static bool ParseUIntRadixDontCare(string token, uint defVal, ref uint val, ref uint b, ref uint mask)
        {
            ulong mask2 = mask;
            long lv = 0;
            // A failed parse leaves the caller's mask unchanged and sets val to defVal.
            if ( ParseInt64RadixDontCare( token, 0, ref lv, ref b, ref mask2 ) == false )
            {
                val = defVal;
                return false;
            }
            // Only the low 32 bits of value and mask are kept.
            val = (uint)lv;
            mask = (uint)mask2;
            return true;
        }

        /// <summary>
        /// Removes the characters in the given string.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="chars"></param>
        /// <returns></returns>
        public static string RemoveChars(string token, string chars)
        {
            if ( token == null || token == "" )
                return token;
            int	inx;
            int	outx = 0;
            int	i;
            char[] cary = chars.ToCharArray();
            char[] carry = token.ToCharArray();
            for ( i = 0; i < carry.Length; i++ )
            {
                for ( inx = 0; inx < cary.Length; inx++ )
                    if ( carry[i] == cary[inx] )
                        break;
                // Surviving characters are compacted in place. For example, "1_000" with "_"
                // removed gives "1000". A null or empty token is returned as is.
                if ( inx == cary.Length )	// wasn't found in char array and thus may be valid - copy it
                    carry[outx++] = carry[i];
            }
            Array.Resize( ref carry, outx );
            return new string( carry );
        }

        /// <summary>
        /// Parse an integer formatted in ascii but in a different radix.  Allows
        /// trailing d, h, or b for selecting the radix and handles int default radix result mismatch.
        /// Same as ParseIntRadix except tokens can have an 'x' for don't care - just clocks the state machine.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="defVal"></param>
        /// <param name="val"></param>
        /// <param name="b"></param>
        /// <param name="mask"></param>
        /// <returns></returns>
        public static bool ParseInt64RadixDontCare(string token, long defVal, ref long val, ref uint b, ref ulong mask)
        {
            string st;
            if(token == null || token.Trim() == "")
            {
                val = defVal;
                return false;
            }

            string		stmp = token.Trim();
            if(stmp.Length == 0)
            {
                val = defVal;
                return false;
            }

            char last = stmp[stmp.Length-1];
            string first = stmp.Substring( 0, stmp.Length-1 );

            if (last == 'd' || last == 'D')
            {
                b = 10;
                st = first;
            }
            else if (last == 'h' || last == 'H')
            {
                b = 16;
                st = first;
            }
            else if (last == 'b' || last == 'B')
            {
                b = 2;
                st = first;
            }
            else
            {
                // An untagged token is always read as decimal here, whatever radix the caller uses
                // elsewhere.
                b = 10;
                st = stmp;
            }

            string		st2;
            // Binary and hex tokens may use x or X as a don't-care digit. Each digit shifts the
            // mask left by one digit width (1 bit for binary, 4 for hex). A real digit fills that
            // slot with b - 1 (1 or 0xF), while an x leaves it zero and is parsed as 0. For
            // example, "1x0b" parses "100", so val = 4 and mask = 101b = 5. "Ax3h" parses "A03",
            // so val = 0xA03 and mask = 0xF0F.
            if ( b == 2 || b == 16 )
            {
                mask = 0;
                st2 = "";
                int	shift = ( b == 2 ) ? 1 : 4;
                for ( int ix = 0; ix < st.Length; ix++ )
                {
                    if ( st[ix] == 'x' || st[ix] == 'X' )
                    {
                        st2 = st2 + "0";
                        mask = mask << shift;
                    }
                    else
                    {
                        st2 = st2 + st[ix].ToString();
                        mask = ( mask << shift ) | ( b - 1 );
                    }
                }
            }
            else
            {
                st2 = st;
                // Decimal tokens have no don't-care digits, so the mask is set to this fixed
                // constant. An x in a decimal token reaches Convert.ToInt64 unchanged and fails
                // the parse.
                mask = 0xFFFFFFFFFFFFFF;
            }

            try
            {
                val = Convert.ToInt64( st2, (int)b );
                return true;
            }
            catch
            {
                val = defVal;
                return false;
            }
        }

        /// <summary>
        /// Parse an integer formatted in ascii but in a base 16 radix.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ParseHexInt(string token, ref int val)
        {
            if(token == null || token.Trim() == "")
                return false;
            try
            {
                // Suffixes are not recognised, so "FFh" fails. A "0x" prefix is accepted, and
                // "FFFFFFFF" gives -1.
                val = Convert.ToInt32(token.Trim(), 16);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
