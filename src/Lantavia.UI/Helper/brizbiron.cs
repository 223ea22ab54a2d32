/*
 * Declares a public class in the Lantavia.UI.Helper namespace with no members.
 */
using ClosedXML.Excel;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;

namespace Lantavia.UI.Helper;

public class brizbiron
{

}
