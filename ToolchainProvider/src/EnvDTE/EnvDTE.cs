/*
 * Declares COM interop views of a few IDE automation interfaces, exposing only what CVToolTask
 * uses: the active configuration's name and the project's property list. Each interface is marked
 * ComImport with a fixed Guid so the runtime can cast the IDE's COM objects to it. Each member
 * carries the DispId through which it is called.
 */
namespace EnvDTE {
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("90813589-FE21-4AA4-A2E5-053FD274E980")]
    public interface Configuration {
        
        string ConfigurationName {
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
    }
    
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("9043FDA1-345B-4364-900F-BC8598EB8E4F")]
    [System.Reflection.DefaultMemberAttribute("Item")]
    public interface ConfigurationManager : System.Collections.IEnumerable {
        
        /// <summary>
        /// Reached as project.ConfigurationManager.ActiveConfiguration.ConfigurationName, and that
        /// name decides the -dbg or -rel flag and the output directory index.
        /// </summary>
        Configuration ActiveConfiguration {
            [System.Runtime.InteropServices.DispIdAttribute(13)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }

    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("866311E6-C887-4143-9833-645F5B93F6F1")]
    [System.Reflection.DefaultMemberAttribute("Name")]
    public interface Project {
        
        Properties Properties {
            [System.Runtime.InteropServices.DispIdAttribute(203)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        ConfigurationManager ConfigurationManager {
            [System.Runtime.InteropServices.DispIdAttribute(213)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }

    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("4CC8CCF5-A926-4646-B17F-B4940CAED472")]
    [System.Reflection.DefaultMemberAttribute("Item")]
    public interface Properties : System.Collections.IEnumerable {

        /// <summary>
        /// DispId -4 is the standard COM new-enum id. The custom marshaler wraps the returned COM
        /// enumerator as an IEnumerator, so foreach over project.Properties works.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        System.Collections.IEnumerator GetEnumerator();
    }
    
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("7B988E06-2581-485E-9322-04881E0600D0")]
    [System.Reflection.DefaultMemberAttribute("Value")]
    public interface Property {
        
        /// <summary>
        /// Marshalled as a VARIANT, so the caller gets a plain object; CVToolTask treats it as
        /// dynamic and calls methods on it at run time.
        /// </summary>
        object Value {
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
        
        string Name {
            [System.Runtime.InteropServices.DispIdAttribute(40)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
    }
}
