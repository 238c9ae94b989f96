/*
 * Maps the deployment manifest XML onto classes for XmlSerializer. A DeploymentManifest root with
 * product attributes holds an AdditionalPackages element, and each of its AdditionalPackage
 * children carries a name and four version parts as attributes. Dostosowywacz2 deserializes this
 * from the podmiot database, then uses each package's name and version parts to find its zip in
 * the launcher database.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Nexo_Import_Towarow_XLS
{
    [XmlRoot(ElementName = "AdditionalPackage")]
    public class AdditionalPackage
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "VersionMajor")]
        public string VersionMajor { get; set; }
        [XmlAttribute(AttributeName = "VersionMinor")]
        public string VersionMinor { get; set; }
        [XmlAttribute(AttributeName = "VersionBuild")]
        public string VersionBuild { get; set; }
        /// <summary>
        /// Version parts stay strings, so sorting by them compares text: revision "10" orders
        /// before "9".
        /// </summary>
        [XmlAttribute(AttributeName = "VersionRevision")]
        public string VersionRevision { get; set; }
    }

    [XmlRoot(ElementName = "AdditionalPackages")]
    public class AdditionalPackages
    {
        /// <summary>
        /// XmlElement on the list means the AdditionalPackage elements sit directly inside
        /// AdditionalPackages, one list entry per element, with no extra wrapper.
        /// </summary>
        [XmlElement(ElementName = "AdditionalPackage")]
        public List<AdditionalPackage> AdditionalPackage { get; set; }
    }

    /// <summary>
    /// Only AdditionalPackages is used by the updater. The product version attributes are
    /// deserialized but not read.
    /// </summary>
    [XmlRoot(ElementName = "DeploymentManifest")]
    public class DeploymentManifestXML
    {
        [XmlElement(ElementName = "AdditionalPackages")]
        public AdditionalPackages AdditionalPackages { get; set; }
        [XmlAttribute(AttributeName = "ProductName")]
        public string ProductName { get; set; }
        [XmlAttribute(AttributeName = "ProductVersionMajor")]
        public string ProductVersionMajor { get; set; }
        [XmlAttribute(AttributeName = "ProductVersionMinor")]
        public string ProductVersionMinor { get; set; }
        [XmlAttribute(AttributeName = "ProductVersionBuild")]
        public string ProductVersionBuild { get; set; }
        [XmlAttribute(AttributeName = "ProductVersionRevision")]
        public string ProductVersionRevision { get; set; }
        [XmlAttribute(AttributeName = "DeploymentName")]
        public string DeploymentName { get; set; }
    }
}
