/*
 * A record is an ordered list of cells with a template name and a free tag object.
 */
using System.Collections.Generic;

namespace GALVONIA.WelraNor.Hermes.Data
{
    internal interface IRecord
    {
        IList<RecordCell> Cells { get; }
        object Tag { get; set; }
        string TemplateName { get; set; }
    }
}
