/*
 * Returns the acknowledgement for a single create, together with the specifier of the new object
 * and its attribute values.
 */
using System;
using System.Collections.Generic;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.ObjectManagement;

namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    public sealed class CreateSubstrateResponse : ResponseWithErrorBase<ServiceAcknowledge>
    {
        public CreateSubstrateResponse(ServiceAcknowledge acknowledge, string objectSpecifier)
            : base(acknowledge)
        {
            if (string.IsNullOrWhiteSpace(objectSpecifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(objectSpecifier));

            ObjectSpecifier = objectSpecifier;
        }

        public string ObjectSpecifier { get; }
        /// <summary>
        /// Starts empty and has no setter, so callers fill it by adding to the list after
        /// construction.
        /// </summary>
        public IList<AttributeValue> AttributeValues { get; } = new List<AttributeValue>();
    }
}
