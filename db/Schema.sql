-- The complaints table and the two stored procedures that Repository.Complaint calls.
CREATE TABLE IrdaComplaint (
    ComplaintID bigint IDENTITY(1,1) PRIMARY KEY,
    Category varchar(20),
    BrokersOfficeWhereComplaintReceive nvarchar(500),
    PolicyNo nvarchar(20),
    ClaimNo nvarchar(20),
    ComplaintantName nvarchar(100),
    BriefSummaryOfComplaint nvarchar(500),
    EmailID nvarchar(50),
    ComplaintDate datetime NOT NULL
);
GO
CREATE PROCEDURE SP_InsertIrdaComplaint
    @Category varchar(20),
    @BrokersOfficeWhereComplaintReceive nvarchar(500),
    @PolicyNo nvarchar(20),
    @ClaimNo nvarchar(20),
    @ComplaintantName nvarchar(100),
    @BriefSummaryOfComplaint nvarchar(500),
    @EmailID nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO IrdaComplaint (Category, BrokersOfficeWhereComplaintReceive, PolicyNo, ClaimNo, ComplaintantName, BriefSummaryOfComplaint, EmailID, ComplaintDate)
    VALUES (@Category, @BrokersOfficeWhereComplaintReceive, @PolicyNo, @ClaimNo, @ComplaintantName, @BriefSummaryOfComplaint, @EmailID, GETDATE());
    SELECT CAST(SCOPE_IDENTITY() AS bigint) AS ComplaintID;
END
GO
CREATE PROCEDURE SP_GetIRDACompalintDetailsByComplaintID
    @ComplaintID bigint
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ComplaintID, ComplaintDate, ComplaintantName, Category, PolicyNo, BriefSummaryOfComplaint, EmailID
    FROM IrdaComplaint
    WHERE ComplaintID = @ComplaintID;
END
GO
