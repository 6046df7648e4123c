/*
 * Declares lookup and storage of Confirmation records by token, by data context type and id, by
 * lecturer, by course or by staffer, plus saving and confirming them. Every list query takes a
 * list of ConfirmationState values alongside its ids.
 */
using cyvivan.Connect.ServiceModel;
using System.Collections.Generic;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IConfirmationRepository
    {
        Confirmation GetConfirmationByToken(IOrmLiteDbContext dbContext, string token);
        List<Confirmation> GetBillingConfirmationsByLecturerId(IOrmLiteDbContext dbContext, GlobalId userId, List<ConfirmationState> confirmationStates);
        /// <summary>
        /// Single-record counterpart of GetConfirmationsByDataContextIds. That method takes many
        /// ids plus a state list, while this one takes one id and no states.
        /// </summary>
        Confirmation GetConfirmationByDataContextId(IOrmLiteDbContext dbContext, ConfirmationContextType dataContextType, string dataContextId);
        List<Confirmation> GetConfirmationsByDataContextIds(IOrmLiteDbContext dbContext, ConfirmationContextType dataContextType, List<string> dataContextIds, List<ConfirmationState> confirmationStates);
        Confirmation SaveConfirmation(IOrmLiteDbContext dbContext, Confirmation confirmation);
        /// <summary>
        /// Takes the token and the target ConfirmationState, and returns a Confirmation.
        /// </summary>
        Confirmation Confirm(IOrmLiteDbContext dbContext, string token, ConfirmationState state);
        List<Confirmation> GetBillingConfirmationsByCourseIds(IOrmLiteDbContext dbContext, List<GlobalId> courseIds, List<ConfirmationState> confirmationStates);
        List<Confirmation> GetBillingConfirmationsByStaffer(IOrmLiteDbContext dbContext, GlobalId userAccountId, List<ConfirmationState> confirmationStates);
    }
}
