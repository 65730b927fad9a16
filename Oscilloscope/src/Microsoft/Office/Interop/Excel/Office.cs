/*
 * Declares the few Excel COM automation interfaces the program uses to start Excel, add a
 * workbook, reach a sheet's cells, rows and columns, and save it. Control starts at Application,
 * which is created through its CoClass, goes through Workbooks.Add and ActiveSheet, and reaches
 * Range members. Excel binds each call by the DispId on the member, not by its name. The GUIDs and
 * DispIds must therefore match Excel's own type library, or calls fail or reach the wrong member.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Dispatch-only interface, so every member is invoked through IDispatch using its DispId.
    /// TypeIdentifier lets it be treated as equivalent to any other interop type with the same
    /// GUID.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00020846-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Range : IEnumerable
    {
        /// <summary>
        /// Typed object because the width crosses COM as a VARIANT; callers assign a number.
        /// </summary>
        [DispId(242)]
        object ColumnWidth
        {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(242)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(242)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }

        /// <summary>
        /// DispId 0 is the default member, which allows cells[row, column] indexing. Both indexes
        /// are optional VARIANTs. The result is dynamic, as with embedded interop types, so
        /// rows[1].EntireRow.Font reaches Excel late-bound.
        /// </summary>
        [IndexerName("_Default")]
        [DispId(0)]
        dynamic this[[In] [Optional] [MarshalAs(UnmanagedType.Struct)] object RowIndex, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object ColumnIndex]
        {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(0)]
            [param: In]
            [param: Optional]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }

        /// <summary>
        /// Expands this range to whole worksheet columns, e.g. a range inside column B becomes all
        /// of column B.
        /// </summary>
        [DispId(246)]
        Range EntireColumn
        {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(246)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Declares only Add; DefaultMember names the indexer Excel exposes for late-bound access.
    /// </summary>
    [ComImport]
    [Guid("000208DB-0000-0000-C000-000000000046")]
    [DefaultMember("_Default")]
    [TypeIdentifier]
    public interface Workbooks : IEnumerable
    {
        /// <summary>
        /// If Template is omitted, the argument goes as a missing VARIANT and Excel uses its
        /// default template. LCIDConversion(1) passes the caller's locale ID as the second
        /// unmanaged argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(181)]
        [LCIDConversion(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Workbook Add([In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Template);
    }

    /// <summary>
    /// Shares its GUID with Worksheet, which only inherits these members.
    /// </summary>
    [ComImport]
    [Guid("000208D8-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _Worksheet
    {
        /// <summary>
        /// Every cell of the sheet; indexed by [row, column] through Range's default member,
        /// starting at 1.
        /// </summary>
        [DispId(238)]
        Range Cells
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(238)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(241)]
        Range Columns
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(241)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(258)]
        Range Rows
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(258)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Only Filename is required; each omitted argument is sent as a missing VARIANT, so Excel
        /// applies its default for it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1925)]
        void SaveAs(
            [In] [MarshalAs(UnmanagedType.BStr)] string Filename,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object FileFormat,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Password,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object WriteResPassword,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object ReadOnlyRecommended,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object CreateBackup,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object AddToMru,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object TextCodepage,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object TextVisualLayout,
            [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Local);
    }

    /// <summary>
    /// Has no members, so a Workbook returned by Add can only be held or passed on.
    /// </summary>
    [ComImport]
    [Guid("000208DA-0000-0000-C000-000000000046")]
    public interface Workbook
    {
    }

    /// <summary>
    /// ActiveSheet is typed object, so callers cast it to this interface to reach Cells, Rows,
    /// Columns and SaveAs.
    /// </summary>
    [ComImport]
    [Guid("000208D8-0000-0000-C000-000000000046")]
    public interface Worksheet : _Worksheet
    {
    }

    /// <summary>
    /// Excel's application object; new Application() creates it by COM through its CoClass.
    /// </summary>
    [ComImport]
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        [DispId(572)]
        Workbooks Workbooks { get; }

        [DispId(307)]
        object ActiveSheet { get; }

        /// <summary>
        /// Setting this to false stops Excel from showing prompts, such as an overwrite
        /// confirmation during SaveAs.
        /// </summary>
        [DispId(343)]
        bool DisplayAlerts { get; set; }

        /// <summary>
        /// Shows or hides Excel's window; a new automation instance starts hidden until this is
        /// set.
        /// </summary>
        [DispId(558)]
        bool Visible { get; set; }
    }

    /// <summary>
    /// Carries the CLSID that new Application() uses to create the Excel COM object.
    /// </summary>
    [ComImport]
    [Guid("00024500-0000-0000-C000-000000000046")]
    public class ApplicationClass
    {
    }
}
