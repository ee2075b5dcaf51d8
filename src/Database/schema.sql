CREATE TABLE [TemplateType] (TemplateTypeId SHORT CONSTRAINT PK_TemplateType PRIMARY KEY, Description TEXT(255));
CREATE TABLE [StudyTemplate] (StudyTemplateId COUNTER CONSTRAINT PK_StudyTemplate PRIMARY KEY, Name TEXT(255) NOT NULL, TemplateTypeId SHORT);
CREATE TABLE [Language] (LanguageId SHORT CONSTRAINT PK_Language PRIMARY KEY, Code TEXT(50), Description TEXT(255), Finished YESNO);
CREATE TABLE [StudyTemplateLanguage] (LanguageId SHORT NOT NULL, StudyTemplateId LONG NOT NULL, CONSTRAINT PK_StudyTemplateLanguage PRIMARY KEY (LanguageId, StudyTemplateId));
CREATE TABLE [Study] (StudyId COUNTER CONSTRAINT PK_Study PRIMARY KEY, Name TEXT(255) NOT NULL, StudyTemplateId LONG, Population LONG, State LONG, Description TEXT(100));
CREATE TABLE [StudyLanguage] (StudyId LONG NOT NULL, LanguageId SHORT NOT NULL, CONSTRAINT PK_StudyLanguage PRIMARY KEY (StudyId, LanguageId));
CREATE TABLE [Factor] (FactorId SHORT CONSTRAINT PK_Factor PRIMARY KEY, Code TEXT(255) NOT NULL, Description TEXT(255), RankFrom LONG, RankTo LONG, StudyTemplateId LONG NOT NULL);
CREATE TABLE [Zone] (ZoneId SHORT CONSTRAINT PK_Zone PRIMARY KEY, Colour TEXT(100), Description TEXT(255) NOT NULL, StudyTemplateId LONG NOT NULL);
CREATE TABLE [FactorZone] (FactorId SHORT NOT NULL, ZoneId SHORT NOT NULL, RankFrom SHORT, RankTo SHORT, CONSTRAINT PK_FactorZone PRIMARY KEY (FactorId, ZoneId));
CREATE TABLE [QuestionTemplate] (QuestionTemplateId COUNTER CONSTRAINT PK_QuestionTemplate PRIMARY KEY, Code TEXT(10), [Order] SHORT, StudyTemplateId LONG, FactorId SHORT);
CREATE TABLE [AnswerTemplate] (AnswerTemplateId COUNTER CONSTRAINT PK_AnswerTemplate PRIMARY KEY, QuestionTemplateId LONG NOT NULL, Weight SHORT NOT NULL);
CREATE TABLE [Question] (QuestionId COUNTER CONSTRAINT PK_Question PRIMARY KEY, Code TEXT(10) NOT NULL, [Order] SHORT, StudyId LONG NOT NULL, FactorId SHORT, IsVariable YESNO, QuestionTemplateId LONG);
CREATE TABLE [Answer] (AnswerId COUNTER CONSTRAINT PK_Answer PRIMARY KEY, Weight SHORT, QuestionId LONG NOT NULL, AnswerTemplateId LONG);
CREATE TABLE [Survey] (SurveyId COUNTER CONSTRAINT PK_Survey PRIMARY KEY, Code SHORT, SurveyDate DATETIME NOT NULL, StudyId LONG NOT NULL, IsCompleted YESNO DEFAULT 0);
CREATE TABLE [SurveyAnswer] (SurveyId LONG NOT NULL, QuestionId LONG NOT NULL, AnswerId LONG NOT NULL, CONSTRAINT PK_SurveyAnswer PRIMARY KEY (SurveyId, QuestionId));
CREATE TABLE [Literal] (LiteralId COUNTER CONSTRAINT PK_Literal PRIMARY KEY, LanguageId SHORT NOT NULL, LiteralText MEMO NOT NULL, QuestionId LONG, AnswerId LONG, QuestionTemplateId LONG, AnswerTemplateId LONG, StudyId LONG);
CREATE TABLE [Parameter] (ParameterName TEXT(50) CONSTRAINT PK_Parameter PRIMARY KEY, ParameterValue TEXT(255))
