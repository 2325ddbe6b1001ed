/*
 * Picks the sample model for the firmware version in the first argument, reads each non-blank line
 * of the file in the second as one such sample, then prints one per-phase energy summary for each
 * integrated result.
 */
using System;
using System.IO;
using System.Linq;
using EMSDataLogger.Model;
using ServiceStack.Text;

// Usage: dotnet run -- <logger firmware version> <file of records, one JSON object a line>
var type = AVGSampleFactory.Instance.AVGSampleType(args[0]);
// Whitespace-only lines are dropped before they reach the deserializer.
var samples = File.ReadLines(args[1])
    .Where(line => line.Trim().Length > 0)
    .Select(line => (AVGSample)JsonSerializer.DeserializeFromString(line, type))
    .ToList();

foreach (var s in SampleCollectionIntegrator.Integrate(samples))
{
    Console.WriteLine($"{s.Id}: Consumption {s.Consumption:0.###} kWh, PVGeneration {s.PVGeneration:0.###} kWh, " +
        $"FromGridToConsumption {s.FromGridToConsumption:0.###} kWh, FromPVToGrid {s.FromPVToGrid:0.###} kWh, " +
        $"FromStorageToConsumption {s.FromStorageToConsumption:0.###} kWh, FromPVToStorage {s.FromPVToStorage:0.###} kWh, " +
        $"SOC {s.SOC} %, SelfConsumptionRatio {s.SelfConsumptionRatio:0.#} %");
}
