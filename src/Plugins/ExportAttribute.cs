using System;

namespace Microsoft.Maps.Plugins
{
    // Summary:
    //     Specifies the usage and cardinality of an export.
    public enum Cardinality
    {
        // Summary:
        //     An export has a fixed cardinality of 1. At run time a service will be exported
        //     for every import.
        Single = 0,
        //
        // Summary:
        //     The export has free cardinality and one service will be exported for every
        //     import.
        Multiple = 1
    }

    // Summary:
    //     Indicates a type that unique can be exported which may or may not satisfy an
    //     import. This class is the base class for both the ExportSingleAttribute and
    //     the ExportMultipleAttribute classes.
    public abstract class ExportAttribute : Attribute
    {
        /// <summary>
        /// Contract and Cardinality are fixed here and have private setters, so only the derived
        /// attributes choose the cardinality.
        /// </summary>
        protected ExportAttribute(string contract, Cardinality cardinality)
        {
            Contract = contract;
            Cardinality = cardinality;
        }

        // Summary:
        //     Gets the cardinality of this export, either Single or Multiple.
        public Cardinality Cardinality { get; private set; }
        //
        // Summary:
        //     Gets a string that identifies the export for the purpose of satisfying imports.
        public string Contract { get; private set; }

        //
        // Summary:
        //     Gets a value that indicates whether this export is the default export. (Not
        //     used in Plugins)
        public bool DefaultExporter { get; set; }
    }
    /// <summary>
    /// Specifies an export with a fixed cardinality of Single
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ExportSingleAttribute : ExportAttribute
    {
        /// <summary>
        /// Properties only, one per property, and inherited by overriding properties.
        /// </summary>
        public ExportSingleAttribute(string contract) : base(contract, Cardinality.Single)
        {
            
        }
    }

    /// <summary>
    /// Specifies an export with a fixed cardinality of Multiple
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ExportMultipleAttribute : ExportAttribute
    {
        /// <summary>
        /// Differs from ExportSingleAttribute only in passing Cardinality.Multiple, so the contract
        /// string alone names the export.
        /// </summary>
        public ExportMultipleAttribute(string contract) : base(contract, Cardinality.Multiple)
        {
            
        }
    }
}
