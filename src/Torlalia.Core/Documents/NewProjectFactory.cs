/*
 * Builds a new project with starter settings: its title and today's creation date, wire types, a
 * default wire type Id, device classes, PLC address patterns, and a single first page. The
 * settings are added as plain data, so they can be edited afterwards like any other project data.
 */
namespace Torlalia.Core.Documents;

public static class NewProjectFactory
{
    public static Project CreateStandard(string title = "", string firstPageName = "Page 1")
    {
        var project = new Project();
        project.Metadata.Title = title;
        project.Metadata.Created = DateOnly.FromDateTime(DateTime.Today);

        project.Settings.WireTypesMutable.AddRange(WireTypeSets.HarmonisedInstallation());
        // Equipment-control types whose Id FindWireType already finds are skipped, so an Id from
        // the harmonised set takes precedence and no Id is added twice.
        project.Settings.WireTypesMutable.AddRange(
            WireTypeSets.EquipmentControl().Where(t => project.Settings.FindWireType(t.Id) is null));

        // The default is set by Id only; nothing here checks it against the wire types just added.
        project.Settings.DefaultWireTypeId = "cac";

        // Starter device classes and PLC patterns - edit freely, they are data.
        project.Settings.DeviceClassesMutable.AddRange([
            new DeviceClass("K", "K", "Relays and contactors"),
            new DeviceClass("Q", "Q", "Power switching"),
            new DeviceClass("S", "S", "Switches and pushbuttons"),
            new DeviceClass("F", "F", "Protection"),
            new DeviceClass("H", "H", "Indication"),
            new DeviceClass("M", "M", "Motors"),
            new DeviceClass("T", "T", "Transformers"),
            new DeviceClass("X", "X", "Terminals and connectors"),
            new DeviceClass("Y", "Y", "Solenoids and actuators"),
            new DeviceClass("A", "A", "Assemblies (PLC, drives, HMI)"),
        ]);

        project.Settings.PlcAddressPatternsMutable.AddRange([
            new PlcAddressPattern("DI", "Digital input", "%I{slot}.{ch}", 1),
            new PlcAddressPattern("DO", "Digital output", "%Q{slot}.{ch}", 1),
            new PlcAddressPattern("RO", "Relay output", "%Q{slot}.{ch}", 1),
            new PlcAddressPattern("AI", "Analogue input", "%IW{n}", 2),
            new PlcAddressPattern("AO", "Analogue output", "%QW{n}", 2),
        ]);

        // The first page gets number 1 and a fresh PageId; the Page constructor is internal, so
        // pages can only be created inside this assembly.
        project.PagesMutable.Add(new Page(PageId.New(), 1, firstPageName));
        return project;
    }
}
