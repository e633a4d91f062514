/*
 * Declares an enum with exactly two values, Text and Raw.
 */
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Xml.Serialization;

namespace Solmevel.ServiceProcess
{
    public enum MediaType { Text, Raw }
}
