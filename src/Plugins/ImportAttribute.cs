using System;

namespace Microsoft.Maps.Plugins
{
    /// <summary>
    /// Only ImportSingleAttribute carries a load policy, and Synchronous is the zero value.
    /// </summary>
    public enum ImportLoadPolicy
    {
        //
        // Summary:
        //     Default policy, the container is loaded immediately during a synchronous import.
        Synchronous = 0,
        //
        // Summary:
        //     The container is loaded asynchronously when the network is idle.
        AsynchronousOnNetworkIdle = 1,
        //
        // Summary:
        //     The container is loaded asynchronously on demand.
        AsynchronousOnDemand = 2
    }

    //
    // Summary:
    //     Indicates that a type can be an importer of the same contract name that one
    //     or more type marked with an ExportAttribute. If the cardinality of the import
    //     is Single, Parts will inject the same instance that it injected in any other
    //     import with the same contract name.
    public abstract class ImportAttribute : Attribute
    {
        /// <summary>
        /// Imports match exports by this exact contract string, so both sides must spell it the
        /// same way.
        /// </summary>
        protected ImportAttribute(string contract, Cardinality cardinality)
        {
            Contract = contract;
            Cardinality = cardinality;
        }
        //
        // Summary:
        //     Gets a value that indicates the requirement for this import, whether Single
        //     or Multiple.
        public Cardinality Cardinality { get; private set; }
        //
        // Summary:
        //     Gets a string that identifies the import for the purpose of establishing connections
        //     to exports.
        public string Contract { get; private set; }
    }
    /// <summary>
    /// Specifies an Imports with fixed Cardinality of Single
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ImportSingleAttribute : ImportAttribute
    {
        /// <summary>
        /// The loadPolicy parameter determines how and when the module containing the imported export is loaded.
        /// </summary>
        /// <param name="contract"></param>
        /// <param name="loadPolicy"></param>
        public ImportSingleAttribute(string contract, ImportLoadPolicy loadPolicy) : this(contract, loadPolicy, false)
        {
            
        }

        /// <summary>
        /// The two-argument overload passes false here, so an import without an explicit flag
        /// requires at least one export.
        /// </summary>
        public ImportSingleAttribute(string contract, ImportLoadPolicy loadPolicy, bool allowZeroExports) : base(contract, Cardinality.Single)
        {
            LoadPolicy = loadPolicy;
            AllowZeroExports = allowZeroExports;
        }

        //
        // Summary:
        //     Gets a value specifying the ImportLoadPolicy.
        public ImportLoadPolicy LoadPolicy { get; private set; }

        //
        // Summary:
        //     Gets a value that indicates whether an import may be left without exports.
        public bool AllowZeroExports { get; private set; }
    }

    /// <summary>
    /// Specifies an import with fixed Cardinality of Multiple
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ImportMultipleAttribute : ImportAttribute
    {
        /// <summary>
        /// Takes no load policy or zero-export flag, unlike ImportSingleAttribute.
        /// </summary>
        public ImportMultipleAttribute(string contract) : base(contract, Cardinality.Multiple)
        {
            
        }
    }
}
