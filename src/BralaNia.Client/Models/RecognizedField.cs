/*
 * A single extracted field: its key and an untyped value, its position, its table coordinates and
 * its confidence. Nomenclature entities carry a period and a VIN. The mapper copies only the key,
 * value, table coordinates, confidence and Vin.
 */
using System;

namespace BralaNia.Client.Models;

public class RecognizedField
{
    public string FieldKey { get; set; }

    /// <summary>
    /// Typed object because the JSON value may be text, a number or something else.
    /// </summary>
    public object FieldValue { get; set; }

    public FieldPosition Location { get; set; }

    public int? DocumentPageIndex { get; set; }

    public int? TableRow { get; set; }

    public int? FieldIndex { get; set; }

    public int? TableIndex { get; set; }

    public float? Confidence { get; set; }

    public string UnconfidentSymbols { get; set; }

    public Nomenclature Nomenclature { get; set; }
}

public class Nomenclature
{
    public Entities Entities { get; set; }
}
public class Entities
{
    public DateTime PeriodFrom { get; set; }

    public DateTime PeriodTo { get; set; }

    public string Vin { get; set; }
}
