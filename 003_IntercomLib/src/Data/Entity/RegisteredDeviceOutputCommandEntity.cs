/*
 * Persisted link between a registered device and an output command assigned to it, tracking
 * assignment, sending and confirmation. The sent and confirmation fields are nullable, so a row
 * can exist before those steps. State is Ok (0) or SendFailure (-1).
 */
using System;

namespace IntercomLib.Data.Entity
{
    public class RegisteredDeviceOutputCommandEntity : EntityBase
    {
        public enum RegisteredDeviceOutputCommandEntityState
        {
            Ok = 0,
            SendFailure = -1
        }

        public long RegisteredDeviceId { get; set; }
        public long OutputCommandObjectId { get; set; }
        public RegisteredDeviceOutputCommandEntityState State { get; set; }
        public DateTime AssignedDate { get; set; }
        public DateTime? SentDate { get; set; }
        public DateTime? ConfirmedDate { get; set; }
        public int? ConfirmationStatusCode { get; set; }
        public string ConfirmationStatusMessage { get; set; }
        public OutputCommandObjectEntity OutputCommandEntity { get; set; }
    }
}
