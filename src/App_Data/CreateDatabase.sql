-- InquiryManager のデータベース (SQL Server)
CREATE TABLE [TableEmp] (
    [EmpID] nvarchar(50) NOT NULL PRIMARY KEY,
    [EmpName] nvarchar(50) NULL,
    [EmpDepertment] nvarchar(50) NULL,
    [Memo] nvarchar(4000) NULL
)
GO
CREATE TABLE [TableInquiry] (
    [InquiryID] int NOT NULL PRIMARY KEY,
    [CreatedTime] datetime NULL,
    [DesignerID] nvarchar(50) NULL,
    [SalespersonID] nvarchar(50) NULL,
    [ResponseTimeLimit] datetime NULL,
    [ResponseTime] datetime NULL,
    [Customer] nvarchar(100) NULL,
    [MachineType] nvarchar(100) NULL,
    [InquiryResult] nvarchar(100) NULL,
    [ManHours] float NULL,
    [EstimateNo] nvarchar(50) NULL,
    [Request] nvarchar(4000) NULL,
    [Response] nvarchar(4000) NULL,
    [Memo] nvarchar(4000) NULL
)
-- 設計者を指定してお問い合わせを作成し、新しい InquiryID を返す
GO
CREATE PROCEDURE [CreateInquiry] @DesignerID nvarchar(50) AS
INSERT INTO [TableInquiry] ([InquiryID], [CreatedTime], [DesignerID])
    SELECT ISNULL(MAX([InquiryID]), 0) + 1, GETDATE(), @DesignerID FROM [TableInquiry];
RETURN (SELECT MAX([InquiryID]) FROM [TableInquiry]);
GO
