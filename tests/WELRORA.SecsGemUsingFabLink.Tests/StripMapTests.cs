/*
 * Tests the E142 strip-map path against the shared FabLinkLoopback fixture. The fixture answers
 * tool requests with canned replies keyed by request name and records outgoing requests and
 * variables. The first test feeds a host reply through the object services into the substrate map
 * service, marks cells as tested or skipped, and parses the ProcessedMapData variable the client
 * reports. The second checks that a reply with no objects gives an empty string, and it removes
 * its reply in a finally block so later tests in the collection do not get it. The last two tests
 * call StripmapData and MapData directly without loopback traffic.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.E142_1_V0211_Schema;
using WELRORA.SecsGemDataStructures;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SigmaInterfaces;
using WELRORA.SubstrateMapService.ServiceUI;
using Xunit;
using static WELRORA.SecsGemUsingFabLink.Tests.FabLinkLoopback;

namespace WELRORA.SecsGemUsingFabLink.Tests
{
    /// <summary>
    /// Joins the FabLinkLoopback collection, so xUnit runs these tests one after another with a
    /// single shared fixture instance.
    /// </summary>
    [Collection(nameof(FabLinkLoopback))]
    public class StripMapTests
    {
        /// <summary>
        /// Namespace of the E142-1 V0211 schema, used by StripMap unless another is passed.
        /// </summary>
        private const string V0211 = "urn:semi-org:xsd.E142-1.V0211.SubstrateMap";
        private readonly FabLinkLoopback loopback;

        public StripMapTests(FabLinkLoopback loopback)
        {
            this.loopback = loopback;
        }

        /// <summary>
        /// Builds a minimal E142 document for one Type2Data substrate whose id appears on both
        /// Substrate and SubstrateMap. Its BinCodeMap has two rows, 1.1 and 11., with '.' as the
        /// NullBin.
        /// </summary>
        private static string StripMap(string id, string ns = V0211) =>
            "<MapData xmlns=\"" + ns + "\"><Substrates><Substrate SubstrateType=\"Type2Data\" SubstrateId=\"" + id + "\" /></Substrates>" +
            "<SubstrateMaps><SubstrateMap SubstrateType=\"Type2Data\" SubstrateId=\"" + id + "\" OriginLocation=\"LowerLeft\"><Overlay MapName=\"CellStatus\">" +
            "<BinCodeMap BinType=\"Soft\" MapType=\"ProcessResult\" NullBin=\".\"><BinCode>1.1</BinCode><BinCode>11.</BinCode></BinCodeMap>" +
            "</Overlay></SubstrateMap></SubstrateMaps></MapData>";

        /// <summary>
        /// The host's E142 strip map comes in through the object services (E39) and the substrate
        /// map service keeps the cell matrix 158 reads from it, as the remote host service hands it
        /// on (whose class names WPF types, which Mono does not load); the matrix the automation
        /// marked goes back as ProcessedMapData: the host's document with the tested and skipped
        /// bin codes.
        /// </summary>
        [Fact]
        public async Task TheSubstrateMapServiceKeepsTheHostsMapAndReportsTheProcessedMap()
        {
            // The map document is escaped with SecurityElement.Escape because it travels inside
            // the Value attribute of an A-format element of the reply.
            loopback.Replies["GetAttributesFromHost"] = "<Reply AckCode=\"0\"><Objects><Object ID=\"S1\"><AttributeValue Name=\"MapData\">" +
                "<Element Format=\"A\" Value=\"" + SecurityElement.Escape(StripMap("S1")) + "\" /></AttributeValue></Object></Objects></Reply>";
            // The first two outgoing bin definitions go to InitializeBincodes. This lets
            // GetBincodeForTest and GetBincodeForSkip below return codes the reported map can
            // carry.
            var bins = loopback.Impl.BinDefinitionsOutgoingMapData;
            ISubstrateMapServiceUI substrateMaps = new SubstrateMapServiceUI();
            substrateMaps.InitializeBincodes(new List<char> { '1' }, bins[1].Bincode, bins[0].Bincode);

            // MaxWait bounds the wait for the loopback's reply; the token cancels the call if
            // nothing arrives in time.
            string fromHost = await loopback.Objects.GetAttributesFromHostAsync("S1", new CancellationTokenSource(MaxWait).Token);
            // Picks the recorded GetAttributesFromHost request; its text must mention the StripMap
            // attribute.
            var request = Next(loopback.ToolRequests, r => (string)r.Attribute("Name") == "GetAttributesFromHost");
            Assert.Contains("StripMap", request.ToString());
            // The returned string becomes the current map for S1 and is parsed into the cell
            // matrix read next.
            substrateMaps.SetCurrentSubstrateMapString("S1", fromHost);
            ISubstrateMapData strip = substrateMaps.GetCurrentSubstrateMapData();
            Assert.Equal(new[] { "1.1", "11." }, StripmapData.BincodeArrayStringFromBincodeMatrix(strip));

            char tested = substrateMaps.GetBincodeForTest().Value;
            // The matrix is indexed [x, y]. Cells (0,0) and (2,0) of row 1.1 and (0,1) of row 11.
            // get the tested code, so every '1' cell but one becomes tested.
            strip.BincodeMatrix[0, 0].Bincode = strip.BincodeMatrix[2, 0].Bincode = strip.BincodeMatrix[0, 1].Bincode = tested;
            // Cell (1,1) gets the skip code. The '.' cells stay untouched, so the rows report as
            // T.T and TS..
            strip.BincodeMatrix[1, 1].Bincode = substrateMaps.GetBincodeForSkip().Value;
            substrateMaps.SetSubstrateMapDataForReporting(strip);
            // The serialised processed map is sent as the ProcessedMapData variable, which the
            // loopback records.
            loopback.Client.SetVariable(CustomVariable.ProcessedMapData, substrateMaps.CreateSubstrateMapStringFromSubstrateMapDataToReport());

            // The reported string is parsed back with the same reader used for host maps.
            var reported = MapData.ReadMapDataTypeFromXmlMultipleNamespaces((string)Next(loopback.Variables, v => v.Name == "ProcessedMapData").Value, "S1");
            var processed = (BinCodeMapType)reported.SubstrateMaps[0].Overlay[0].Items[0];
            Assert.Equal(new[] { "T.T", "TS." }, processed.BinCode.Select(b => b.Value));
            // Exactly the two codes used appear among the bin definitions. Sorting removes any
            // dependence on their order.
            Assert.Equal(new[] { "S", "T" }, processed.BinDefinitions.Select(b => b.BinCode).OrderBy(b => b));
        }

        /// <summary>A host that acknowledges but returns no object gives no map, not an exception.</summary>
        [Fact]
        public async Task AnAnswerWithoutObjectsGivesAnEmptyMap()
        {
            // An acknowledged reply (AckCode 0) whose Objects element is empty.
            loopback.Replies["GetAttributesFromHost"] = "<Reply AckCode=\"0\"><Objects /></Reply>";
            try
            {
                Assert.Equal(string.Empty, await loopback.Objects.GetAttributesFromHostAsync("S9", new CancellationTokenSource(MaxWait).Token));
                // Confirms the request still went out although no object came back.
                Next(loopback.ToolRequests, r => (string)r.Attribute("Name") == "GetAttributesFromHost");
            }
            finally
            {
                // Removes the reply from the shared fixture even when an assertion above fails.
                loopback.Replies.TryRemove("GetAttributesFromHost", out _);
            }
        }

        /// <summary>A map without cells differs from a map of the same size with cells, both ways.</summary>
        [Fact]
        public void AMapWithoutCellsDiffersFromTheSameMapWithCells()
        {
            // Size 1×1 but no BincodeMatrix at all.
            var withoutCells = new StripmapData { ObjectId = "S5", SubstrateMapSizeX = 1, SubstrateMapSizeY = 1 };
            // The copy constructor takes over from withoutCells and the initializer then sets a
            // one-cell matrix, so the matrix is the difference under test.
            var withCells = new StripmapData(withoutCells) { BincodeMatrix = new IBincodeData[,] { { new BincodeData { Bincode = '1' } } } };

            // Checked in both directions, so a missing matrix on either side of Equals must not
            // count as equal.
            Assert.False(withoutCells.Equals(withCells));
            Assert.False(withCells.Equals(withoutCells));
        }

        /// <summary>A V1016 map is read as V0211; a map of another substrate is refused.</summary>
        [Fact]
        public void MapsOfTheNewerVersionAreReadAndMapsOfAnotherSubstrateRefused()
        {
            // V1016 namespace: the reader accepts it, and the parsed map has the two rows of
            // StripMap.
            var newer = MapData.ReadMapDataTypeFromXmlMultipleNamespaces(StripMap("S2", "urn:semi-org:xsd.E142-1.V1016.SubstrateMap"), "S2");
            Assert.Equal(2, MapData.ParseE142MapData(newer, "S2", "1").SubstrateMapSizeY);

            var other = MapData.ReadMapDataTypeFromXmlMultipleNamespaces(StripMap("S3"), "S3");
            // A map for S3 parsed as S4 makes ParseE142MapData throw StripmapException.
            var refused = Assert.Throws<StripmapException>(() => MapData.ParseE142MapData(other, "S4", "1"));
            // The exception carries the EntityNotFound application error number.
            Assert.Equal((int)SigmaInterfaceApplicationErrors.EntityNotFound, refused.ErrorNumber);
        }
    }
}
