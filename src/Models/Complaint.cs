/*
 * Carries form data from the controllers to the repositories: the complaint insert reads category,
 * office, policy and claim numbers, complainant name, summary and email, the contact mailer reads
 * the contact fields below, and the complaint controller checks CaptchaCode before any save.
 */
using System;
using System.Web;

namespace NorneTro.Models
{
    public class Complaint
    {

        public Int64 ComplaintID { get; set; }
        public string Category { get; set; }
        public string BrokersOfficeWhereComplaintReceive { get; set; }
        public string PolicyNo { get; set; }
        public string ClaimNo { get; set; }
        public string ComplaintantName { get; set; }
        public string BriefSummaryOfComplaint { get; set; }
        public DateTime DateOfResolution { get; set; }
        public string PolicySourceBy { get; set; }
        public DateTime ComplaintDate { get; set; }
        public string ResolvedBy { get; set; }
        public string ComplaintStatus { get; set; }
        public string FPRemark { get; set; }
        public Int64 UpdatedBy { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string EmailID { get; set; }

        //Contact
        public string FullName { get; set; }
        public string ContactMe { get; set; }
        public string PhoneNo { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// Checked against the session before the insert; never passed to the stored procedure.
        /// </summary>
        public string CaptchaCode { get; set; }
    }
}
