/*
 * Declares the contracts for E39 object services and the kinds of comparison an attribute filter
 * can use. IObjectManager works on the objects held for the tool. IObjectServices has two sides:
 * its FromHost and OnHost methods send requests to the host, and its Register methods take the
 * handlers that answer the same kinds of request coming from the host. Every async method here
 * takes a CancellationToken along with its request object.
 */
namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests;

    /// <summary>Object services (E39) on the objects FabLink holds for the tool.</summary>
    public interface IObjectManager
    {
        Task<GetAttributesResponse> GetAttributesAsync(GetAttributesRequest arguments, CancellationToken cancellationToken);
        Task<SetAttributesResponse> SetAttributesAsync(SetAttributesRequest arguments, CancellationToken cancellationToken);
        Task<CreateObjectResponse> CreateObjectAsync(CreateObjectRequest arguments, CancellationToken cancellationToken);
        Task<DeleteObjectResponse> DeleteObjectAsync(DeleteObjectRequest arguments, CancellationToken cancellationToken);
    }

    /// <summary>Object services (E39) with the host: the tool asks it, and answers the host's requests.</summary>
    public interface IObjectServices
    {
        Task<GetAttributesResponse> GetAttributesFromHostAsync(GetAttributesRequest arguments, CancellationToken cancellationToken);
        Task<GetAttributeNamesResponse> GetAttributeNamesFromHostAsync(GetAttributeNamesRequest arguments, CancellationToken cancellationToken);
        Task<CreateObjectResponse> CreateObjectOnHostAsync(CreateObjectRequest arguments, CancellationToken cancellationToken);
        Task<SetAttributesResponse> SetAttributesOnHostAsync(SetAttributesRequest arguments, CancellationToken cancellationToken);
        /// <summary>
        /// Each Register method takes one handler, called with the host's request and a token,
        /// whose task gives the response to send back.
        /// </summary>
        void RegisterGetAttributes(Func<GetAttributesRequest, CancellationToken, Task<GetAttributesResponse>> handler);
        void RegisterSetAttributes(Func<SetAttributesRequest, CancellationToken, Task<SetAttributesResponse>> handler);
        void RegisterCreateObject(Func<CreateObjectRequest, CancellationToken, Task<CreateObjectResponse>> handler);
        void RegisterDeleteObject(Func<DeleteObjectRequest, CancellationToken, Task<DeleteObjectResponse>> handler);
    }

    /// <summary>How an attribute filter compares (E39 ATTRRELN); Equal is another caller's name for EqualTo.</summary>
    public enum ValueRelationship
    {
        /// <summary>
        /// No member has an explicit value, so EqualTo is 0 and each later member counts up by one
        /// in the order written. Inserting or reordering members changes the numbers they stand
        /// for.
        /// </summary>
        EqualTo,
        NotEqualTo,
        LessThan,
        LessThanOrEqualTo,
        GreaterThan,
        GreaterThanOrEqualTo,
        AttributePresent,
        AttributeAbsent,
        Contained,
        NotContained,

        /// <summary>
        /// This alias has the value of EqualTo, 0, so the two names compare equal.
        /// </summary>
        Equal = EqualTo,
    }
}
