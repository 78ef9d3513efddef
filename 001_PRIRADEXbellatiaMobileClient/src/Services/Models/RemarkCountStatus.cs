/*
 * Holds one confirmation status record for a remark or one of its fragments, with recipient,
 * customer and an optional timestamp, and compares two records field by field.
 */
using PRIRADEX.bellatia.MobileClient.Models.Remark.Enums;
using System;

namespace PRIRADEX.bellatia.MobileClient.Services.Models
{
    public class RemarkCountStatus
    {
        public Guid Id { get; set; }
        public Guid RemarkId { get; set; }
        public DateTime? Timestamp { get; set; }
        public string RecipientId { get; set; }
        public string CustomerId { get; set; }
        public ConfirmationType Status { get; set; }
        public RemarkFragmentType FragmentType { get; set; }
        public Guid? FragmentId { get; set; }

        public RemarkCountStatus(Guid id, Guid remarkId, DateTime? timestamp, string recipientId, string customerId, ConfirmationType status, RemarkFragmentType fragmentType, Guid? fragmentId)
        {
            Id = id;
            RemarkId = remarkId;
            Timestamp = timestamp;
            RecipientId = recipientId;
            CustomerId = customerId;
            Status = status;
            FragmentType = fragmentType;
            FragmentId = fragmentId;
        }

        /// <summary>
        /// Compares all eight properties; strings compare by content, and the nullable Timestamp
        /// and FragmentId match when both are null. object.Equals and GetHashCode are not
        /// overridden, so collections using default equality still compare references. A null
        /// argument throws NullReferenceException.
        /// </summary>
        public bool Equals(RemarkCountStatus other)
        {
            if (Id == other.Id &&
                RemarkId == other.RemarkId &&
                Timestamp == other.Timestamp &&
                RecipientId == other.RecipientId &&
                CustomerId == other.CustomerId &&
                Status == other.Status &&
                FragmentType == other.FragmentType &&
                FragmentId == other.FragmentId)
                return true;
            else
                return false;
        }
    }
}
