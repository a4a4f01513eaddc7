/*
 * Builds the description of one substrate transfer: the substrate's identifier, its source and
 * target locations, and, for batch ends, the position inside the batch. Each public static factory
 * covers one pairing of source and target kinds. It turns any carrier plus slot number into a
 * single string of the form carrier, dot, two-digit slot, after checking that the slot lies
 * between 1 and Definitions.MaxSlotNumber. Overloads that take carrierIdentifier and slotNumber in
 * place of substrateIdentifier build the substrate identifier in that same form. Every factory
 * goes through the private constructor, which rejects blank strings. The batch factories then set
 * the position properties through object initializers.
 */
using System;

namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement
{
    /// <summary>
    /// Instances come only from the static factories, because the constructor is private. After
    /// creation, every property is read-only from outside.
    /// </summary>
    public class SubstrateMovement
    {
        /// <summary>
        /// Shared by every factory. It receives the identifier strings already composed and only
        /// checks that each one is non-blank.
        /// </summary>
        private SubstrateMovement(
            string substrateIdentifier,
            string sourceLocationIdentifier,
            string targetLocationIdentifier)
        {
            // These checks see only the final strings. A composed carrier value always contains
            // the dot, so it passes even when the carrier identifier was empty or null.
            // Interpolation writes null as nothing, giving for example ".03".
            if (string.IsNullOrWhiteSpace(substrateIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(substrateIdentifier));
            if (string.IsNullOrWhiteSpace(sourceLocationIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(sourceLocationIdentifier));
            if (string.IsNullOrWhiteSpace(targetLocationIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(targetLocationIdentifier));

            SubstrateIdentifier = substrateIdentifier;
            SourceLocationIdentifier = sourceLocationIdentifier;
            TargetLocationIdentifier = targetLocationIdentifier;
        }

        /// <summary>
        /// Set only by the batch factories through their initializers. It stays null for movements
        /// whose source (this property) or target (the next one) is not a batch location.
        /// </summary>
        public string PositionInSourceBatchLocation { get; private set; }
        public string PositionInTargetBatchLocation { get; private set; }
        public string SourceLocationIdentifier { get; }
        public string TargetLocationIdentifier { get; }
        public string SubstrateIdentifier { get; }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="substrateIdentifier"></param>
        /// <param name="sourceCarrierIdentifier"></param>
        /// <param name="sourceSlotNumber"></param>
        /// <param name="targetSubstrateLocationIdentifier"></param>
        /// <returns></returns>
        public static SubstrateMovement FromCarrierToEquipment(
            string substrateIdentifier,
            string sourceCarrierIdentifier,
            byte sourceSlotNumber,
            string targetSubstrateLocationIdentifier)
        {
            // A byte cannot be negative, so this rejects slot 0 and slots 100 through 255. Slots 1
            // through 99 pass.
            if (sourceSlotNumber < 1 || sourceSlotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(sourceSlotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            // With sourceCarrierIdentifier "CAR7" and slot 3, the source becomes "CAR7.03". The
            // :00 format pads single digits, and since valid slots stop at 99, the slot part here
            // is always two digits.
            return new SubstrateMovement(substrateIdentifier, $"{sourceCarrierIdentifier}.{sourceSlotNumber:00}", targetSubstrateLocationIdentifier);
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="carrierIdentifier"></param>
        /// <param name="slotNumber"></param>
        /// <param name="sourceCarrierIdentifier"></param>
        /// <param name="sourceSlotNumber"></param>
        /// <param name="targetSubstrateLocationIdentifier"></param>
        /// <returns></returns>
        public static SubstrateMovement FromCarrierToEquipment(
            string carrierIdentifier,
            byte slotNumber,
            string sourceCarrierIdentifier,
            byte sourceSlotNumber,
            string targetSubstrateLocationIdentifier)
        {
            // Both slots are checked before anything is built, with slotNumber first. When both
            // are out of range, the exception names slotNumber.
            if (slotNumber < 1 || slotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(slotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");
            if (sourceSlotNumber < 1 || sourceSlotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(sourceSlotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            // Here the substrate identifier is itself composed from carrier and slot: "CAR7" and
            // 12 give "CAR7.12". The source is composed the same way from the source carrier.
            return new SubstrateMovement($"{carrierIdentifier}.{slotNumber:00}", $"{sourceCarrierIdentifier}.{sourceSlotNumber:00}", targetSubstrateLocationIdentifier);
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="substrateIdentifier"></param>
        /// <param name="sourceSubstrateLocationIdentifier"></param>
        /// <param name="targetCarrierIdentifier"></param>
        /// <param name="targetSlotNumber"></param>
        /// <returns></returns>
        public static SubstrateMovement FromEquipmentToCarrier(
            string substrateIdentifier,
            string sourceSubstrateLocationIdentifier,
            string targetCarrierIdentifier,
            byte targetSlotNumber)
        {
            // Only the target is a carrier here, so only its slot is range-checked. The equipment
            // source string is passed through as given.
            if (targetSlotNumber < 1 || targetSlotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(targetSlotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            // The target becomes carrier dot slot, so "CAR2" with slot 25 gives "CAR2.25".
            return new SubstrateMovement(substrateIdentifier, sourceSubstrateLocationIdentifier, $"{targetCarrierIdentifier}.{targetSlotNumber:00}");
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="carrierIdentifier"></param>
        /// <param name="slotNumber"></param>
        /// <param name="sourceSubstrateLocationIdentifier"></param>
        /// <param name="targetCarrierIdentifier"></param>
        /// <param name="targetSlotNumber"></param>
        /// <returns></returns>
        public static SubstrateMovement FromEquipmentToCarrier(
            string carrierIdentifier,
            byte slotNumber,
            string sourceSubstrateLocationIdentifier,
            string targetCarrierIdentifier,
            byte targetSlotNumber)
        {
            // slotNumber only feeds the composed substrate identifier, while targetSlotNumber
            // feeds the target location.
            if (slotNumber < 1 || slotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(slotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");
            if (targetSlotNumber < 1 || targetSlotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(targetSlotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            // The substrate identifier and the target are both composed strings, and the equipment
            // source passes unchanged.
            return new SubstrateMovement($"{carrierIdentifier}.{slotNumber:00}", sourceSubstrateLocationIdentifier, $"{targetCarrierIdentifier}.{targetSlotNumber:00}");
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="substrateIdentifier"></param>
        /// <param name="sourceCarrierIdentifier"></param>
        /// <param name="sourceSlotNumber"></param>
        /// <param name="targetCarrierIdentifier"></param>
        /// <param name="targetSlotNumber"></param>
        /// <returns></returns>
        public static SubstrateMovement FromCarrierToCarrier(
            string substrateIdentifier,
            string sourceCarrierIdentifier,
            byte sourceSlotNumber,
            string targetCarrierIdentifier,
            byte targetSlotNumber)
        {
            // Source and target slots are checked independently. Nothing rejects a move within one
            // carrier, such as "CAR1" slot 2 to "CAR1" slot 5, or even identical ends.
            if (sourceSlotNumber < 1 || sourceSlotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(sourceSlotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            if (targetSlotNumber < 1 || targetSlotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(targetSlotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            // Both ends use the carrier dot slot form, giving for example source "CAR1.02" and
            // target "CAR1.05".
            return new SubstrateMovement(substrateIdentifier, $"{sourceCarrierIdentifier}.{sourceSlotNumber:00}", $"{targetCarrierIdentifier}.{targetSlotNumber:00}");
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="carrierIdentifier"></param>
        /// <param name="slotNumber"></param>
        /// <param name="sourceCarrierIdentifier"></param>
        /// <param name="sourceSlotNumber"></param>
        /// <param name="targetCarrierIdentifier"></param>
        /// <param name="targetSlotNumber"></param>
        /// <returns></returns>
        public static SubstrateMovement FromCarrierToCarrier(
            string carrierIdentifier,
            byte slotNumber,
            string sourceCarrierIdentifier,
            byte sourceSlotNumber,
            string targetCarrierIdentifier,
            byte targetSlotNumber)
        {
            // Three slot checks run in parameter order: slotNumber, then sourceSlotNumber, then
            // targetSlotNumber. The first failure is the one reported.
            if (slotNumber < 1 || slotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(slotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");
            if (sourceSlotNumber < 1 || sourceSlotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(sourceSlotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");
            if (targetSlotNumber < 1 || targetSlotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(targetSlotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            // Every string here is composed, for example substrate "CAR1.01", source "CAR3.04" and
            // target "CAR5.10".
            return new SubstrateMovement($"{carrierIdentifier}.{slotNumber:00}", $"{sourceCarrierIdentifier}.{sourceSlotNumber:00}", $"{targetCarrierIdentifier}.{targetSlotNumber:00}");
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="substrateIdentifier"></param>
        /// <param name="sourceSubstrateLocationIdentifier"></param>
        /// <param name="targetSubstrateLocationIdentifier"></param>
        /// <returns></returns>
        public static SubstrateMovement FromEquipmentToEquipment(
            string substrateIdentifier,
            string sourceSubstrateLocationIdentifier,
            string targetSubstrateLocationIdentifier)
        {
            // No slot is involved, so the only validation is the constructor's non-blank check on
            // the three strings as given.
            return new SubstrateMovement(substrateIdentifier, sourceSubstrateLocationIdentifier, targetSubstrateLocationIdentifier);
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="carrierIdentifier"></param>
        /// <param name="slotNumber"></param>
        /// <param name="sourceSubstrateLocationIdentifier"></param>
        /// <param name="targetSubstrateLocationIdentifier"></param>
        /// <returns></returns>
        public static SubstrateMovement FromEquipmentToEquipment(
            string carrierIdentifier,
            byte slotNumber,
            string sourceSubstrateLocationIdentifier,
            string targetSubstrateLocationIdentifier)
        {
            // The slot only builds the substrate identifier. Both equipment locations are passed
            // through.
            if (slotNumber < 1 || slotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(slotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            // "CAR9" with slot 4 yields substrate identifier "CAR9.04" between two unchanged
            // equipment location strings.
            return new SubstrateMovement($"{carrierIdentifier}.{slotNumber:00}", sourceSubstrateLocationIdentifier, targetSubstrateLocationIdentifier);
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="substrateIdentifier"></param>
        /// <param name="sourceCarrierIdentifier"></param>
        /// <param name="sourceSlotNumber"></param>
        /// <param name="targetBatchLocationIdentifier"></param>
        /// <param name="positionInTargetBatch"></param>
        /// <returns></returns>
        public static SubstrateMovement FromCarrierToBatch(
            string substrateIdentifier,
            string sourceCarrierIdentifier,
            byte sourceSlotNumber,
            string targetBatchLocationIdentifier,
            string positionInTargetBatch)
        {
            // Only the source carrier slot is checked. The batch position is stored without
            // validation and may be null or empty.
            if (sourceSlotNumber < 1 || sourceSlotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(sourceSlotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            // The initializer runs after the constructor's checks have passed.
            // PositionInSourceBatchLocation stays null because the source is a carrier.
            return new SubstrateMovement(substrateIdentifier, $"{sourceCarrierIdentifier}.{sourceSlotNumber:00}", targetBatchLocationIdentifier)
            {
                PositionInTargetBatchLocation = positionInTargetBatch
            };
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="carrierIdentifier"></param>
        /// <param name="slotNumber"></param>
        /// <param name="targetBatchLocationIdentifier"></param>
        /// <param name="positionInTargetBatch"></param>
        /// <returns></returns>
        public static SubstrateMovement FromCarrierToBatch(
            string carrierIdentifier,
            byte slotNumber,
            string targetBatchLocationIdentifier,
            string positionInTargetBatch)
        {
            // One carrier slot serves as both the substrate's identity and its source location.
            if (slotNumber < 1 || slotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(slotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            // The same composed string is used twice: "CAR4" with slot 9 gives substrate
            // identifier "CAR4.09" and source "CAR4.09".
            return new SubstrateMovement($"{carrierIdentifier}.{slotNumber:00}", $"{carrierIdentifier}.{slotNumber:00}", targetBatchLocationIdentifier)
            {
                PositionInTargetBatchLocation = positionInTargetBatch
            };
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="substrateIdentifier"></param>
        /// <param name="sourceBatchLocationIdentifier"></param>
        /// <param name="positionInSourceBatch"></param>
        /// <param name="targetCarrierIdentifier"></param>
        /// <param name="targetSlotNumber"></param>
        /// <returns></returns>
        public static SubstrateMovement FromBatchToCarrier(
            string substrateIdentifier,
            string sourceBatchLocationIdentifier,
            string positionInSourceBatch,
            string targetCarrierIdentifier,
            byte targetSlotNumber)
        {
            // The target carrier slot is range-checked. The source batch position is stored as
            // given.
            if (targetSlotNumber < 1 || targetSlotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(targetSlotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            // Only the source-side position is set. PositionInTargetBatchLocation remains null
            // because the target is a carrier.
            return new SubstrateMovement(substrateIdentifier, sourceBatchLocationIdentifier, $"{targetCarrierIdentifier}.{targetSlotNumber:00}")
            {
                PositionInSourceBatchLocation = positionInSourceBatch
            };
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="carrierIdentifier"></param>
        /// <param name="slotNumber"></param>
        /// <param name="sourceBatchLocationIdentifier"></param>
        /// <param name="positionInSourceBatch"></param>
        /// <param name="targetCarrierIdentifier"></param>
        /// <param name="targetSlotNumber"></param>
        /// <returns></returns>
        public static SubstrateMovement FromBatchToCarrier(
            string carrierIdentifier,
            byte slotNumber,
            string sourceBatchLocationIdentifier,
            string positionInSourceBatch,
            string targetCarrierIdentifier,
            byte targetSlotNumber)
        {
            // This range check covers the slot that forms the substrate identifier.
            if (slotNumber < 1 || slotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(slotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            // The target is composed as targetCarrierIdentifier, a dot and targetSlotNumber padded
            // to two digits. The source batch position is attached after construction.
            return new SubstrateMovement($"{carrierIdentifier}.{slotNumber:00}", sourceBatchLocationIdentifier, $"{targetCarrierIdentifier}.{targetSlotNumber:00}")
            {
                PositionInSourceBatchLocation = positionInSourceBatch
            };
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="substrateIdentifier"></param>
        /// <param name="sourceBatchLocationIdentifier"></param>
        /// <param name="positionInSourceBatch"></param>
        /// <param name="targetBatchLocationIdentifier"></param>
        /// <param name="positionInTargetBatch"></param>
        /// <returns></returns>
        public static SubstrateMovement FromBatchToBatch(
            string substrateIdentifier,
            string sourceBatchLocationIdentifier,
            string positionInSourceBatch,
            string targetBatchLocationIdentifier,
            string positionInTargetBatch)
        {
            // Both batch positions are set and passed through unvalidated. No slot is involved, so
            // only the constructor's checks apply.
            return new SubstrateMovement(substrateIdentifier, sourceBatchLocationIdentifier, targetBatchLocationIdentifier)
            {
                PositionInSourceBatchLocation = positionInSourceBatch,
                PositionInTargetBatchLocation = positionInTargetBatch
            };
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="carrierIdentifier"></param>
        /// <param name="slotNumber"></param>
        /// <param name="sourceBatchLocationIdentifier"></param>
        /// <param name="positionInSourceBatch"></param>
        /// <param name="targetBatchLocationIdentifier"></param>
        /// <param name="positionInTargetBatch"></param>
        /// <returns></returns>
        public static SubstrateMovement FromBatchToBatch(
            string carrierIdentifier,
            byte slotNumber,
            string sourceBatchLocationIdentifier,
            string positionInSourceBatch,
            string targetBatchLocationIdentifier,
            string positionInTargetBatch)
        {
            // The range check applies to the slot that forms the substrate identifier.
            if (slotNumber < 1 || slotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(slotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            // The substrate identifier is carrier dot slot, for example "CAR2.08". Both batch
            // locations and both positions pass through as given.
            return new SubstrateMovement($"{carrierIdentifier}.{slotNumber:00}", sourceBatchLocationIdentifier, targetBatchLocationIdentifier)
            {
                PositionInSourceBatchLocation = positionInSourceBatch,
                PositionInTargetBatchLocation = positionInTargetBatch
            };
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="substrateIdentifier"></param>
        /// <param name="sourceBatchLocationIdentifier"></param>
        /// <param name="positionInSourceBatch"></param>
        /// <param name="targetSubstrateLocationIdentifier"></param>
        /// <returns></returns>
        public static SubstrateMovement FromBatchToSubstrateLocation(
            string substrateIdentifier,
            string sourceBatchLocationIdentifier,
            string positionInSourceBatch,
            string targetSubstrateLocationIdentifier)
        {
            // The source is a batch, so its position is recorded. The target is a substrate
            // location with no position, leaving PositionInTargetBatchLocation null.
            return new SubstrateMovement(substrateIdentifier, sourceBatchLocationIdentifier, targetSubstrateLocationIdentifier)
            {
                PositionInSourceBatchLocation = positionInSourceBatch
            };
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="carrierIdentifier"></param>
        /// <param name="slotNumber"></param>
        /// <param name="sourceBatchLocationIdentifier"></param>
        /// <param name="positionInSourceBatch"></param>
        /// <param name="targetSubstrateLocationIdentifier"></param>
        /// <returns></returns>
        public static SubstrateMovement FromBatchToSubstrateLocation(
            string carrierIdentifier,
            byte slotNumber,
            string sourceBatchLocationIdentifier,
            string positionInSourceBatch,
            string targetSubstrateLocationIdentifier)
        {
            if (slotNumber < 1 || slotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(slotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            // Same as the identifier-based overload, except that the substrate identifier is
            // composed from carrier and slot.
            return new SubstrateMovement($"{carrierIdentifier}.{slotNumber:00}", sourceBatchLocationIdentifier, targetSubstrateLocationIdentifier)
            {
                PositionInSourceBatchLocation = positionInSourceBatch
            };
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="substrateIdentifier"></param>
        /// <param name="sourceSubstrateLocationIdentifier"></param>
        /// <param name="targetBatchLocationIdentifier"></param>
        /// <param name="positionInTargetBatch"></param>
        /// <returns></returns>
        public static SubstrateMovement FromSubstrateLocationToBatch(
            string substrateIdentifier,
            string sourceSubstrateLocationIdentifier,
            string targetBatchLocationIdentifier,
            string positionInTargetBatch)
        {
            // Mirror of FromBatchToSubstrateLocation: here only the target-side position is
            // filled.
            return new SubstrateMovement(substrateIdentifier, sourceSubstrateLocationIdentifier, targetBatchLocationIdentifier)
            {
                PositionInTargetBatchLocation = positionInTargetBatch
            };
        }

        /// <summary>
        /// Create a SubstrateMovement object needed for TransferSubstrates.
        /// </summary>
        /// <param name="carrierIdentifier"></param>
        /// <param name="slotNumber"></param>
        /// <param name="sourceSubstrateLocationIdentifier"></param>
        /// <param name="targetBatchLocationIdentifier"></param>
        /// <param name="positionInTargetBatch"></param>
        /// <returns></returns>
        public static SubstrateMovement FromSubstrateLocationToBatch(
            string carrierIdentifier,
            byte slotNumber,
            string sourceSubstrateLocationIdentifier,
            string targetBatchLocationIdentifier,
            string positionInTargetBatch)
        {
            if (slotNumber < 1 || slotNumber > Definitions.MaxSlotNumber)
                throw new ArgumentOutOfRangeException(nameof(slotNumber), $"Range of valid value is [1..{Definitions.MaxSlotNumber}]");

            // The substrate identifier is composed, so "CAR6" and 1 give "CAR6.01". The target
            // batch position is set after construction.
            return new SubstrateMovement($"{carrierIdentifier}.{slotNumber:00}", sourceSubstrateLocationIdentifier, targetBatchLocationIdentifier)
            {
                PositionInTargetBatchLocation = positionInTargetBatch
            };
        }
    }
}
