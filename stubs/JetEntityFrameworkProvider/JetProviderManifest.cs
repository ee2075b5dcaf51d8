// Stand-in for the provider manifest of JetEntityFrameworkProvider, the Entity Framework 6 provider
// for Jet, which is not served: the Jet types of src/Database/schema.sql that the entities use, and
// how they map to and from the entities' property types.
using System;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;

namespace JetEntityFrameworkProvider
{
    /// <summary>
    /// Builds the manifest from ManifestXml and maps types both ways. GetStoreType sends a string
    /// whose bounded MaxLength is at most 255 to text of that length, so MaxLength 100 gives
    /// text(100), and sends any other string to memo. It maps Int32 to long, never to counter.
    /// Kinds other than Boolean, Int16, Int32, DateTime and String throw here, whereas the real
    /// provider also maps types such as double and guid.
    /// </summary>
    public sealed class JetProviderManifest : DbXmlEnabledProviderManifest
    {
        public static readonly JetProviderManifest Instance = new JetProviderManifest();

        private const int TextMaxLength = 255;

        private const string ManifestXml =
@"<ProviderManifest Namespace=""Jet"" xmlns=""http://schemas.microsoft.com/ado/2006/04/edm/providermanifest"">
  <Types>
    <Type Name=""yesno"" PrimitiveTypeKind=""Boolean"" />
    <Type Name=""short"" PrimitiveTypeKind=""Int16"" />
    <Type Name=""long"" PrimitiveTypeKind=""Int32"" />
    <Type Name=""counter"" PrimitiveTypeKind=""Int32"" />
    <Type Name=""datetime"" PrimitiveTypeKind=""DateTime"">
      <FacetDescriptions>
        <Precision DefaultValue=""0"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""text"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength Minimum=""1"" Maximum=""255"" DefaultValue=""255"" Constant=""false"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""memo"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength DefaultValue=""1073741823"" Constant=""true"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
  </Types>
</ProviderManifest>";

        private JetProviderManifest() : base(XmlReader.Create(new StringReader(ManifestXml))) { }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var edmType = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (storeType.EdmType.Name)
            {
                case "text":
                    return TypeUsage.CreateStringTypeUsage(edmType, true, false, (int)storeType.Facets[MaxLengthFacetName].Value);
                case "memo":
                    return TypeUsage.CreateStringTypeUsage(edmType, true, false);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edmType);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["yesno"]);
                case PrimitiveTypeKind.Int16:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["short"]);
                case PrimitiveTypeKind.Int32:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["long"]);
                case PrimitiveTypeKind.DateTime:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["datetime"]);
                case PrimitiveTypeKind.String:
                    Facet maxLength;
                    if (edmType.Facets.TryGetValue(MaxLengthFacetName, false, out maxLength) && !maxLength.IsUnbounded && maxLength.Value != null && (int)maxLength.Value <= TextMaxLength)
                        return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["text"], true, false, (int)maxLength.Value);
                    return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["memo"], true, false);
                default:
                    throw new NotSupportedException("Jet provider: no store type for " + kind);
            }
        }

        public override bool SupportsInExpression() => true;

        protected override XmlReader GetDbInformation(string informationType)
        {
            throw new ProviderIncompatibleException("Jet provider: no " + informationType);
        }
    }
}
