namespace Ixritec.BusinessLayer.Users
{
    using DalleZo.Core.Implementations;
    
    /// <summary>
    /// Вид доступа к функциям 
    /// GENERATED: DO NOT EDIT
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("", "")]
    public enum SecurityPermissionAccessLevel: int
    {
        /// <summary>
        /// Разрешено
        /// </summary>
        Allow = 0,

        /// <summary>
        /// Запрещено
        /// </summary>
        Deny = 1,

        /// <summary>
        /// Разрешено с подтверждением
        /// </summary>
        AllowWithApproval = 2,
    }

    /// <summary>
    /// Функции для возможной проверки доступности 
    /// GENERATED: DO NOT EDIT
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("", "")]
    public enum SecurityPermissionId: int
    {
        /// <summary>
        /// Создание клиентов 
        /// </summary>
        CustomerCreate = 0,

        /// <summary>
        /// Изменение кода клиента 
        /// </summary>
        CustomerChangeId = 1,

        /// <summary>
        /// Изменение наименования клиента 
        /// </summary>
        CustomerChangeName = 2,

        /// <summary>
        /// Изменение наименование 2 клиента 
        /// </summary>
        CustomerChangeName2 = 3,

        /// <summary>
        /// Изменение наименование 3 клиента 
        /// </summary>
        CustomerChangeName3 = 4,

        /// <summary>
        /// Изменение наименование 4 клиента 
        /// </summary>
        CustomerChangeName4 = 5,

        /// <summary>
        /// Изменение факса клиента 
        /// </summary>
        CustomerChangeFax = 6,

        /// <summary>
        /// Изменение мобильного номера клиента 
        /// </summary>
        CustomerChangeMobilePhone = 7,

        /// <summary>
        /// Изменение телефонного номера клиента 
        /// </summary>
        CustomerChangePhone = 8,

        /// <summary>
        /// Изменение электронной почты клиента 
        /// </summary>
        CustomerChangeEmail = 9,

        /// <summary>
        /// Изменение адреса клиента 
        /// </summary>
        CustomerChangeAddress = 10,

        /// <summary>
        /// Изменение адреса 2 клиента 
        /// </summary>
        CustomerChangeAddress2 = 11,

        /// <summary>
        /// Изменение города клиента 
        /// </summary>
        CustomerChangeCity = 12,

        /// <summary>
        /// Изменение почтового индекса клиента 
        /// </summary>
        CustomerChangeZip = 13,

        /// <summary>
        /// Изменение страны клиента 
        /// </summary>
        CustomerChangeCountry = 14,

        /// <summary>
        /// Изменение области клиента 
        /// </summary>
        CustomerChangeState = 15,

        /// <summary>
        /// Изменение района клиента 
        /// </summary>
        CustomerChangeDistrict = 16,

        /// <summary>
        /// Изменение сайта клиента 
        /// </summary>
        CustomerChangeWebPage = 17,

        /// <summary>
        /// Изменение регистрационного кода полученного в ЕС клиента 
        /// </summary>
        CustomerChangeEURegCode = 18,

        /// <summary>
        /// Изменение регистрационного кода клиента 
        /// </summary>
        CustomerChangeRegCode = 19,

        /// <summary>
        /// Изменение текстового поля 1 клиента 
        /// </summary>
        CustomerChangeTextField1 = 20,

        /// <summary>
        /// Изменение текстового поля 2 клиента 
        /// </summary>
        CustomerChangeTextField2 = 21,

        /// <summary>
        /// Изменение десятичного поля 1 клиента 
        /// </summary>
        CustomerChangeDecimalField1 = 22,

        /// <summary>
        /// Изменение десятичного поля 2 клиента 
        /// </summary>
        CustomerChangeDecimalField2 = 23,

        /// <summary>
        /// Изменение целочисленного поля 1 клиента 
        /// </summary>
        CustomerChangeIntegerField1 = 24,

        /// <summary>
        /// Изменение целочисленного поля 2 клиента 
        /// </summary>
        CustomerChangeIntegerField2 = 25,

        /// <summary>
        /// Изменение кода выбора 1 клиента 
        /// </summary>
        CustomerChangeCodelist1 = 26,

        /// <summary>
        /// Изменение кода выбора 2 клиента 
        /// </summary>
        CustomerChangeCodelist2 = 27,

        /// <summary>
        /// Изменение кода выбора 3 клиента 
        /// </summary>
        CustomerChangeCodelist3 = 28,

        /// <summary>
        /// Изменение кода выбора 4 клиента 
        /// </summary>
        CustomerChangeCodelist4 = 29,

        /// <summary>
        /// Изменение кода выбора 5 клиента 
        /// </summary>
        CustomerChangeCodelist5 = 30,

        /// <summary>
        /// Изменение кода выбора 6 клиента 
        /// </summary>
        CustomerChangeCodelist6 = 31,

        /// <summary>
        /// Изменение кода выбора 7 клиента 
        /// </summary>
        CustomerChangeCodelist7 = 32,

        /// <summary>
        /// Изменение кода выбора 8 клиента 
        /// </summary>
        CustomerChangeCodelist8 = 33,

        /// <summary>
        /// Изменение кода выбора 9 клиента 
        /// </summary>
        CustomerChangeCodelist9 = 34,

        /// <summary>
        /// Изменение кода выбора 10 клиента 
        /// </summary>
        CustomerChangeCodelist10 = 35,

        /// <summary>
        /// Изменение кода выбора 11 клиента 
        /// </summary>
        CustomerChangeCodelist11 = 36,

        /// <summary>
        /// Изменение кода выбора 12 клиента 
        /// </summary>
        CustomerChangeCodelist12 = 37,

        /// <summary>
        /// Изменение текстового поля примечания клиента 
        /// </summary>
        CustomerChangeNote = 38,

        /// <summary>
        /// Изменение кода НДС клиента 
        /// </summary>
        CustomerChangeVatCode = 39,

        /// <summary>
        /// Изменение поля связи с организационной структурой клиента 
        /// </summary>
        CustomerChangeToSalesTeamAssignment = 40,

        /// <summary>
        /// Изменение текстового поля примечания поля связи с организационной структурой клиента 
        /// </summary>
        CustomerChangeSTNote = 41,

        /// <summary>
        /// Изменение частоты посещений клиента 
        /// </summary>
        CustomerChangeSTVisitFrequency = 42,

        /// <summary>
        /// Изменение текстового поля 1 поля связи с организационной структурой клиента 
        /// </summary>
        CustomerChangeSTTextField1 = 43,

        /// <summary>
        /// Изменение текстового поля 2 поля связи с организационной структурой клиента 
        /// </summary>
        CustomerChangeSTTextField2 = 44,

        /// <summary>
        /// Изменение десятичного поля 1 поля связи с организационной структурой клиента 
        /// </summary>
        CustomerChangeSTDecimalField1 = 45,

        /// <summary>
        /// Изменение десятичного поля 2 поля связи с организационной структурой клиента 
        /// </summary>
        CustomerChangeSTDecimalField2 = 46,

        /// <summary>
        /// Изменение целочисленного поля 1 поля связи с организационной структурой клиента 
        /// </summary>
        CustomerChangeSTIntegerField1 = 47,

        /// <summary>
        /// Изменение целочисленного поля 2 поля связи с организационной структурой клиента 
        /// </summary>
        CustomerChangeSTIntegerField2 = 48,

        /// <summary>
        /// Изменение поля связи с организационной структурой кода выбора 1 клиента 
        /// </summary>
        CustomerChangeSTCodelist1 = 49,

        /// <summary>
        /// Изменение поля связи с организационной структурой кода выбора 2 клиента 
        /// </summary>
        CustomerChangeSTCodelist2 = 50,

        /// <summary>
        /// Изменение поля связи с организационной структурой кода выбора 3 клиента 
        /// </summary>
        CustomerChangeSTCodelist3 = 51,

        /// <summary>
        /// Изменение поля связи с организационной структурой кода выбора 4 клиента 
        /// </summary>
        CustomerChangeSTCodelist4 = 52,

        /// <summary>
        /// Изменение поля связи с организационной структурой кода выбора 5 клиента 
        /// </summary>
        CustomerChangeSTCodelist5 = 53,

        /// <summary>
        /// Изменение поля связи с организационной структурой кода выбора 6 клиента 
        /// </summary>
        CustomerChangeSTCodelist6 = 54,

        /// <summary>
        /// Изменение поля связи с организационной структурой кода выбора 7 клиента 
        /// </summary>
        CustomerChangeSTCodelist7 = 55,

        /// <summary>
        /// Изменение поля связи с организационной структурой кода выбора 8 клиента 
        /// </summary>
        CustomerChangeSTCodelist8 = 56,

        /// <summary>
        /// Изменение поля связи с организационной структурой кода выбора 9 клиента 
        /// </summary>
        CustomerChangeSTCodelist9 = 57,

        /// <summary>
        /// Изменение поля связи с организационной структурой кода выбора 10 клиента 
        /// </summary>
        CustomerChangeSTCodelist10 = 58,

        /// <summary>
        /// Изменение поля связи с организационной структурой кода выбора 11 клиента 
        /// </summary>
        CustomerChangeSTCodelist11 = 59,

        /// <summary>
        /// Изменение поля связи с организационной структурой кода выбора 12 клиента 
        /// </summary>
        CustomerChangeSTCodelist12 = 60,

        /// <summary>
        /// Задание кода клиента при создании 
        /// </summary>
        CustomerCreateId = 61,

        /// <summary>
        /// Задание наименование 2 клиента при создании 
        /// </summary>
        CustomerCreateName2 = 62,

        /// <summary>
        /// Задание наименование 3 клиента при создании 
        /// </summary>
        CustomerCreateName3 = 63,

        /// <summary>
        /// Задание наименование 4 клиента при создании 
        /// </summary>
        CustomerCreateName4 = 64,

        /// <summary>
        /// Задание факса клиента при создании 
        /// </summary>
        CustomerCreateFax = 65,

        /// <summary>
        /// Задание телефонного номера клиента при создании 
        /// </summary>
        CustomerCreatePhone = 66,

        /// <summary>
        /// Задание мобильного номера клиента при создании 
        /// </summary>
        CustomerCreateMobilePhone = 67,

        /// <summary>
        /// Задание электронной почты клиента при создании 
        /// </summary>
        CustomerCreateEmail = 68,

        /// <summary>
        /// Задание адреса клиента при создании 
        /// </summary>
        CustomerCreateAddress = 69,

        /// <summary>
        /// Задание адреса 2 клиента при создании 
        /// </summary>
        CustomerCreateAddress2 = 70,

        /// <summary>
        /// Задание города клиента при создании 
        /// </summary>
        CustomerCreateCity = 71,

        /// <summary>
        /// Задание почтового индекса клиента при создании 
        /// </summary>
        CustomerCreateZip = 72,

        /// <summary>
        /// Задание страны клиента при создании 
        /// </summary>
        CustomerCreateCountry = 73,

        /// <summary>
        /// Задание области клиента при создании 
        /// </summary>
        CustomerCreateState = 74,

        /// <summary>
        /// Задание района клиента при создании 
        /// </summary>
        CustomerCreateDistrict = 75,

        /// <summary>
        /// Задание сайта клиента при создании 
        /// </summary>
        CustomerCreateWebPage = 76,

        /// <summary>
        /// Задание регистрационного кода полученного в ЕС клиента при создании 
        /// </summary>
        CustomerCreateEURegCode = 77,

        /// <summary>
        /// Задание регистрационного кода клиента при создании 
        /// </summary>
        CustomerCreateRegCode = 78,

        /// <summary>
        /// Задание текстового поля 1 клиента при создании 
        /// </summary>
        CustomerCreateTextField1 = 79,

        /// <summary>
        /// Задание текстового поля 2 клиента при создании 
        /// </summary>
        CustomerCreateTextField2 = 80,

        /// <summary>
        /// Задание десятичного поля 1 клиента при создании 
        /// </summary>
        CustomerCreateDecimalField1 = 81,

        /// <summary>
        /// Задание десятичного поля 2 клиента при создании 
        /// </summary>
        CustomerCreateDecimalField2 = 82,

        /// <summary>
        /// Задание целочисленного поля 1 клиента при создании 
        /// </summary>
        CustomerCreateIntegerField1 = 83,

        /// <summary>
        /// Задание целочисленного поля 2 клиента при создании 
        /// </summary>
        CustomerCreateIntegerField2 = 84,

        /// <summary>
        /// Задание кода выбора 1 клиента при создании 
        /// </summary>
        CustomerCreateCodelist1 = 85,

        /// <summary>
        /// Задание кода выбора 2 клиента при создании 
        /// </summary>
        CustomerCreateCodelist2 = 86,

        /// <summary>
        /// Задание кода выбора 3 клиента при создании 
        /// </summary>
        CustomerCreateCodelist3 = 87,

        /// <summary>
        /// Задание кода выбора 4 клиента при создании 
        /// </summary>
        CustomerCreateCodelist4 = 88,

        /// <summary>
        /// Задание кода выбора 5 клиента при создании 
        /// </summary>
        CustomerCreateCodelist5 = 89,

        /// <summary>
        /// Задание кода выбора 6 клиента при создании 
        /// </summary>
        CustomerCreateCodelist6 = 90,

        /// <summary>
        /// Задание кода выбора 7 клиента при создании 
        /// </summary>
        CustomerCreateCodelist7 = 91,

        /// <summary>
        /// Задание кода выбора 8 клиента при создании 
        /// </summary>
        CustomerCreateCodelist8 = 92,

        /// <summary>
        /// Задание кода выбора 9 клиента при создании 
        /// </summary>
        CustomerCreateCodelist9 = 93,

        /// <summary>
        /// Задание кода выбора 10 клиента при создании 
        /// </summary>
        CustomerCreateCodelist10 = 94,

        /// <summary>
        /// Задание кода выбора 11 клиента при создании 
        /// </summary>
        CustomerCreateCodelist11 = 95,

        /// <summary>
        /// Задание кода выбора 12 клиента при создании 
        /// </summary>
        CustomerCreateCodelist12 = 96,

        /// <summary>
        /// Задание текстового поля примечания клиента при создании 
        /// </summary>
        CustomerCreateNote = 97,

        /// <summary>
        /// Задание кода НДС клиента при создании 
        /// </summary>
        CustomerCreateVatCode = 98,

        /// <summary>
        /// Задание текстового поля примечания поля связи с организационной структурой клиента при создании 
        /// </summary>
        CustomerCreateSTNote = 99,

        /// <summary>
        /// Задание частоты посещений клиента при создании 
        /// </summary>
        CustomerCreateSTVisitFrequency = 100,

        /// <summary>
        /// Задание текстового поля 1 поля связи с организационной структурой клиента при создании 
        /// </summary>
        CustomerCreateSTTextField1 = 101,

        /// <summary>
        /// Задание текстового поля 2 поля связи с организационной структурой клиента при создании 
        /// </summary>
        CustomerCreateSTTextField2 = 102,

        /// <summary>
        /// Задание десятичного поля 1 поля связи с организационной структурой клиента при создании 
        /// </summary>
        CustomerCreateSTDecimalField1 = 103,

        /// <summary>
        /// Задание десятичного поля 2 поля связи с организационной структурой клиента при создании 
        /// </summary>
        CustomerCreateSTDecimalField2 = 104,

        /// <summary>
        /// Задание целочисленного поля 1 поля связи с организационной структурой клиента при создании 
        /// </summary>
        CustomerCreateSTIntegerField1 = 105,

        /// <summary>
        /// Задание целочисленного поля 2 поля связи с организационной структурой клиента при создании 
        /// </summary>
        CustomerCreateSTIntegerField2 = 106,

        /// <summary>
        /// Задание поля связи с организационной структурой кода выбора 1 клиента при создании 
        /// </summary>
        CustomerCreateSTCodelist1 = 107,

        /// <summary>
        /// Задание поля связи с организационной структурой кода выбора 2 клиента при создании 
        /// </summary>
        CustomerCreateSTCodelist2 = 108,

        /// <summary>
        /// Задание поля связи с организационной структурой кода выбора 3 клиента при создании 
        /// </summary>
        CustomerCreateSTCodelist3 = 109,

        /// <summary>
        /// Задание поля связи с организационной структурой кода выбора 4 клиента при создании 
        /// </summary>
        CustomerCreateSTCodelist4 = 110,

        /// <summary>
        /// Задание поля связи с организационной структурой кода выбора 5 клиента при создании 
        /// </summary>
        CustomerCreateSTCodelist5 = 111,

        /// <summary>
        /// Задание поля связи с организационной структурой кода выбора 6 клиента при создании 
        /// </summary>
        CustomerCreateSTCodelist6 = 112,

        /// <summary>
        /// Задание поля связи с организационной структурой кода выбора 7 клиента при создании 
        /// </summary>
        CustomerCreateSTCodelist7 = 113,

        /// <summary>
        /// Задание поля связи с организационной структурой кода выбора 8 клиента при создании 
        /// </summary>
        CustomerCreateSTCodelist8 = 114,

        /// <summary>
        /// Задание поля связи с организационной структурой кода выбора 9 клиента при создании 
        /// </summary>
        CustomerCreateSTCodelist9 = 115,

        /// <summary>
        /// Задание поля связи с организационной структурой кода выбора 10 клиента при создании 
        /// </summary>
        CustomerCreateSTCodelist10 = 116,

        /// <summary>
        /// Задание поля связи с организационной структурой кода выбора 11 клиента при создании 
        /// </summary>
        CustomerCreateSTCodelist11 = 117,

        /// <summary>
        /// Задание поля связи с организационной структурой кода выбора 12 клиента при создании 
        /// </summary>
        CustomerCreateSTCodelist12 = 118,

        /// <summary>
        /// Задание признака классификации клиента при создании 
        /// </summary>
        CustomerCreateClassification = 119,

        /// <summary>
        /// Изменение признака классификации клиента  
        /// </summary>
        CustomerChangeClassification = 120,

        /// <summary>
        /// Подтверждение клиентов 
        /// </summary>
        ApproveCustomers = 121,

        /// <summary>
        /// Планирование календаря активностей 
        /// </summary>
        ActivityCalendarPlanning = 122,

        /// <summary>
        /// Расчет рейтинга торговой точки 
        /// </summary>
        StoreRatingCalculation = 123,

        /// <summary>
        /// Выполнение частичной инвентаризации 
        /// </summary>
        TradeAssetPartialAudit = 124,

        // The names the application layer checks under; each is one of the permissions above.
        CreateCustomers = CustomerCreate,
        ChangeCustomerSalesTeam = CustomerChangeToSalesTeamAssignment,
        ApmCustomerCreationCanCreateNotes = CustomerCreateNote,
        ApmCustomerCanModifyNotes = CustomerChangeNote,
        ApmCustomerCanModifyName = CustomerChangeName,
        ApmCustomerCreationCanCreateName2 = CustomerCreateName2,
        ApmCustomerCreationCanModifyName2 = CustomerChangeName2,
        ApmCustomerCreationCanCreateName3 = CustomerCreateName3,
        ApmCustomerCreationCanModifyName3 = CustomerChangeName3,
        ApmCustomerCreationCanCreateName4 = CustomerCreateName4,
        ApmCustomerCreationCanModifyName4 = CustomerChangeName4,
        ApmCustomerCreationCanCreateAddress1 = CustomerCreateAddress,
        ApmCustomerCreationCanModifyAddress1 = CustomerChangeAddress,
        ApmCustomerCreationCanCreateAddress2 = CustomerCreateAddress2,
        ApmCustomerCreationCanModifyAddress2 = CustomerChangeAddress2,
        ApmCustomerCreationCanCreateCity = CustomerCreateCity,
        ApmCustomerCreationCanModifyCity = CustomerChangeCity,
        ApmCustomerCreationCanCreateZip = CustomerCreateZip,
        ApmCustomerCreationCanModifyZip = CustomerChangeZip,
        ApmCustomerCreationCanCreateDistinct = CustomerCreateDistrict,
        ApmCustomerCreationCanModifyDistinct = CustomerChangeDistrict,
        ApmCustomerCreationCanCreateCountry = CustomerCreateCountry,
        ApmCustomerCreationCanModifyCountry = CustomerChangeCountry,
        ApmCustomerCreationCanCreateState = CustomerCreateState,
        ApmCustomerCreationCanModifyState = CustomerChangeState,
        ApmCustomerCreationCanCreatePhone = CustomerCreatePhone,
        ApmCustomerCreationCanModifyPhone = CustomerChangePhone,
        ApmCustomerCreationCanCreateMobile = CustomerCreateMobilePhone,
        ApmCustomerCreationCanModifyMobile = CustomerChangeMobilePhone,
        ApmCustomerCreationCanCreateFax = CustomerCreateFax,
        ApmCustomerCreationCanModifyFax = CustomerChangeFax,
        ApmCustomerCreationCanCreateEmail = CustomerCreateEmail,
        ApmCustomerCreationCanModifyEmail = CustomerChangeEmail,
        ApmCustomerCreationCanCreateWebPage = CustomerCreateWebPage,
        ApmCustomerCreationCanModifyWebPage = CustomerChangeWebPage,
        ApmCustomerCreationCanCreateEuRegistrationCode = CustomerCreateEURegCode,
        ApmCustomerCreationCanModifyEuRegistationCode = CustomerChangeEURegCode,
        ApmCustomerCreationCanCreateRegistrationCode = CustomerCreateRegCode,
        ApmCustomerCreationCanModifyRegistationCode = CustomerChangeRegCode,
        ApmCustomerCreationCanCreateNumber = CustomerCreateId,
        ApmCustomerCreationCanModifyNumber = CustomerChangeId,
        ApmCustomerCreationCanCreateTextField1 = CustomerCreateTextField1,
        ApmCustomerCreationCanModifyTextField1 = CustomerChangeTextField1,
        ApmCustomerCreationCanCreateTextField2 = CustomerCreateTextField2,
        ApmCustomerCreationCanModifyTextField2 = CustomerChangeTextField2,
        ApmCustomerCreationCanCreateIntegerField1 = CustomerCreateIntegerField1,
        ApmCustomerCreationCanModifyIntegerField1 = CustomerChangeIntegerField1,
        ApmCustomerCreationCanCreateIntegerField2 = CustomerCreateIntegerField2,
        ApmCustomerCreationCanModifyIntegerField2 = CustomerChangeIntegerField2,
        ApmCustomerCreationCanCreateDecimalField1 = CustomerCreateDecimalField1,
        ApmCustomerCreationCanModifyDecimalField1 = CustomerChangeDecimalField1,
        ApmCustomerCreationCanCreateDecimalField2 = CustomerCreateDecimalField2,
        ApmCustomerCreationCanModifyDecimalField2 = CustomerChangeDecimalField2,
        ApmCustomerCreationCanCreateVatCode = CustomerCreateVatCode,
        ApmCustomerCreationCanModifyVatCode = CustomerChangeVatCode,
        ApmCustomerCreationCanCreateCodelist1 = CustomerCreateCodelist1,
        ApmCustomerCreationCanModifyCodelist1 = CustomerChangeCodelist1,
        ApmCustomerCreationCanCreateCodelist2 = CustomerCreateCodelist2,
        ApmCustomerCreationCanModifyCodelist2 = CustomerChangeCodelist2,
        ApmCustomerCreationCanCreateCodelist3 = CustomerCreateCodelist3,
        ApmCustomerCreationCanModifyCodelist3 = CustomerChangeCodelist3,
        ApmCustomerCreationCanCreateCodelist4 = CustomerCreateCodelist4,
        ApmCustomerCreationCanModifyCodelist4 = CustomerChangeCodelist4,
        ApmCustomerCreationCanCreateCodelist5 = CustomerCreateCodelist5,
        ApmCustomerCreationCanModifyCodelist5 = CustomerChangeCodelist5,
        ApmCustomerCreationCanCreateCodelist6 = CustomerCreateCodelist6,
        ApmCustomerCreationCanModifyCodelist6 = CustomerChangeCodelist6,
        ApmCustomerCreationCanCreateCodelist7 = CustomerCreateCodelist7,
        ApmCustomerCreationCanModifyCodelist7 = CustomerChangeCodelist7,
        ApmCustomerCreationCanCreateCodelist8 = CustomerCreateCodelist8,
        ApmCustomerCreationCanModifyCodelist8 = CustomerChangeCodelist8,
        ApmCustomerCreationCanCreateCodelist9 = CustomerCreateCodelist9,
        ApmCustomerCreationCanModifyCodelist9 = CustomerChangeCodelist9,
        ApmCustomerCreationCanCreateCodelist10 = CustomerCreateCodelist10,
        ApmCustomerCreationCanModifyCodelist10 = CustomerChangeCodelist10,
        ApmCustomerCreationCanCreateCodelist11 = CustomerCreateCodelist11,
        ApmCustomerCreationCanModifyCodelist11 = CustomerChangeCodelist11,
        ApmCustomerCreationCanCreateCodelist12 = CustomerCreateCodelist12,
        ApmCustomerCreationCanModifyCodelist12 = CustomerChangeCodelist12,
        SalesTeamNoteCreate = CustomerCreateSTNote,
        SalesTeamNoteChange = CustomerChangeSTNote,
        SalesTeamTextFieldCreate = CustomerCreateSTTextField1,
        SalesTeamTextFieldChange = CustomerChangeSTTextField1,
        SalesTeamTextField2Create = CustomerCreateSTTextField2,
        SalesTeamTextField2Change = CustomerChangeSTTextField2,
        SalesTeamIntegerCreate = CustomerCreateSTIntegerField1,
        SalesTeamIntegerChange = CustomerChangeSTIntegerField1,
        SalesTeamInteger2Create = CustomerCreateSTIntegerField2,
        SalesTeamInteger2Change = CustomerChangeSTIntegerField2,
        SalesTeamDecimalCreate = CustomerCreateSTDecimalField1,
        SalesTeamDecimalChange = CustomerChangeSTDecimalField1,
        SalesTeamDecimal2Create = CustomerCreateSTDecimalField2,
        SalesTeamDecimal2Change = CustomerChangeSTDecimalField2,
        SalesTeamVisitFrequencyCreate = CustomerCreateSTVisitFrequency,
        SalesTeamVisitFrequencyChange = CustomerChangeSTVisitFrequency,
        SalesTeamCodelist1Create = CustomerCreateSTCodelist1,
        SalesTeamCodelist1Change = CustomerChangeSTCodelist1,
        SalesTeamCodelist2Create = CustomerCreateSTCodelist2,
        SalesTeamCodelist2Change = CustomerChangeSTCodelist2,
        SalesTeamCodelist3Create = CustomerCreateSTCodelist3,
        SalesTeamCodelist3Change = CustomerChangeSTCodelist3,
        SalesTeamCodelist4Create = CustomerCreateSTCodelist4,
        SalesTeamCodelist4Change = CustomerChangeSTCodelist4,
        SalesTeamCodelist5Create = CustomerCreateSTCodelist5,
        SalesTeamCodelist5Change = CustomerChangeSTCodelist5,
        SalesTeamCodelist6Create = CustomerCreateSTCodelist6,
        SalesTeamCodelist6Change = CustomerChangeSTCodelist6,
        SalesTeamCodelist7Create = CustomerCreateSTCodelist7,
        SalesTeamCodelist7Change = CustomerChangeSTCodelist7,
        SalesTeamCodelist8Create = CustomerCreateSTCodelist8,
        SalesTeamCodelist8Change = CustomerChangeSTCodelist8,
        SalesTeamCodelist9Create = CustomerCreateSTCodelist9,
        SalesTeamCodelist9Change = CustomerChangeSTCodelist9,
        SalesTeamCodelist10Create = CustomerCreateSTCodelist10,
        SalesTeamCodelist10Change = CustomerChangeSTCodelist10,
        SalesTeamCodelist11Create = CustomerCreateSTCodelist11,
        SalesTeamCodelist11Change = CustomerChangeSTCodelist11,
        SalesTeamCodelist12Create = CustomerCreateSTCodelist12,
        SalesTeamCodelist12Change = CustomerChangeSTCodelist12,
        SalesTeamClassificationCreate = CustomerCreateClassification,
        SalesTeamClassificationChange = CustomerChangeClassification,

        // The customer-field permissions the application layer counts toward editing a customer
        // (HasPermissionToEditCustomerAsync counts Edit and View alike); each is one of the
        // permissions above, which the role's permissions are loaded as.
        EditCustomerName = CustomerChangeName,
        ViewCustomerName = CustomerChangeName2,
        EditCustomerAddress = CustomerChangeAddress,
        ViewCustomerAddress = CustomerChangeAddress2,
        EditCustomerLatitudeLongitude = CustomerChangeCity,
        ViewCustomerLatitudeLongitude = CustomerChangeZip,
        EditCustomerContact = CustomerChangePhone,
        ViewCustomerContact = CustomerChangeMobilePhone,
        EditCustomerOfficeContact = CustomerChangeEmail,
        ViewCustomerOfficeContact = CustomerChangeFax,
        EditCustomerTaxNumber = CustomerChangeVatCode,
        ViewCustomerTaxNumber = CustomerChangeRegCode,
        EditCustomerOutletType = CustomerChangeClassification,
        ViewCustomerOutletType = CustomerChangeNote,
        EditCustomerFieldCustom = CustomerChangeTextField1,
        ViewCustomerFieldCustom = CustomerChangeTextField2,
        EditCustomerFieldCustom2 = CustomerChangeDecimalField1,
        ViewCustomerFieldCustom2 = CustomerChangeDecimalField2,
        EditCustomerFieldCustom3 = CustomerChangeIntegerField1,
        ViewCustomerFieldCustom3 = CustomerChangeIntegerField2,
        EditCustomerFieldCustom4 = CustomerChangeName3,
        ViewCustomerFieldCustom4 = CustomerChangeName4,
        EditCustomerFieldCustom5 = CustomerChangeCountry,
        ViewCustomerFieldCustom5 = CustomerChangeState,
        EditCustomerFieldCustom6 = CustomerChangeDistrict,
        ViewCustomerFieldCustom6 = CustomerChangeWebPage,
        EditCustomerFieldCustom7 = CustomerChangeEURegCode,
        ViewCustomerFieldCustom7 = CustomerChangeId,
        EditCustomerFieldCustom8 = CustomerChangeCodelist11,
        ViewCustomerFieldCustom8 = CustomerChangeCodelist12,
        EditCustomerFieldCustom9 = CustomerChangeSTTextField1,
        ViewCustomerFieldCustom9 = CustomerChangeSTTextField2,
        EditCustomerFieldCustom10 = CustomerChangeSTDecimalField1,
        ViewCustomerFieldCustom10 = CustomerChangeSTDecimalField2,
        EditCustomerFieldCustom11 = CustomerChangeSTIntegerField1,
        ViewCustomerFieldCustom11 = CustomerChangeSTIntegerField2,
        EditCustomerFieldCustom12 = CustomerChangeSTNote,
        ViewCustomerFieldCustom12 = CustomerChangeSTVisitFrequency,
        EditCustomerFieldCustom13 = CustomerChangeSTCodelist1,
        ViewCustomerFieldCustom13 = CustomerChangeSTCodelist2,
        EditCustomerType = CustomerChangeCodelist1,
        ViewCustomerType = CustomerChangeCodelist2,
        EditCustomerSubType = CustomerChangeCodelist3,
        ViewCustomerSubType = CustomerChangeCodelist4,
        EditCustomerPriceLevel = CustomerChangeCodelist5,
        ViewCustomerPriceLevel = CustomerChangeCodelist6,
        EditCustomerPriceStrategy = CustomerChangeCodelist7,
        ViewCustomerPriceStrategy = CustomerChangeCodelist8,
        EditCustomerIndustryType = CustomerChangeCodelist9,
        ViewCustomerIndustryType = CustomerChangeCodelist10,

        // Permissions the application layer checks that are not listed above.
        ViewCustomerStoreRating = 175,
        ApmCustomerCreationCanCaptureSignatures = 176,
        ApmCustomerCreationCanBeFlagged = 177,
        ApmCustomerCreationCanChangeLatitude = 178,
        ApmCustomerCreationCanChangeLongitude = 179,
        ApmCustomerCreationCanValidateGpsData = 180,
        ApmCustomerCreationCanAttachVisitingCards = 181,
        ApmCustomerCreationCanConductCustomerSurvey = 182,
        ApmCustomerCreationCanCreateImages = 183,
        ApmCustomerCreationCanUpdateAndCreateAddresses = 184,
        ApmCustomerCreationCanUpdateAndCreateCodelist1 = 185,
        ApmCustomerCreationCanUpdateAndCreateCodelist2 = 186,
        ApmCustomerCreationCanUpdateAndCreateCodelist3 = 187,
        ApmCustomerCreationCanUpdateAndCreateCodelist4 = 188,
        ApmCustomerCreationCanUpdateAndCreateCodelist5 = 189,
        ApmCustomerCreationCanUpdateAndCreateCodelist6 = 190,
        ApmCustomerCreationCanUpdateAndCreateCodelist7 = 191,
        ApmCustomerCreationCanUpdateAndCreateCodelist8 = 192,
        ApmCustomerCreationCanUpdateAndCreateCodelist9 = 193,
        ApmCustomerCreationCanUpdateAndCreateCodelist10 = 194,
        ApmCustomerCreationCanUpdateAndCreateCodelist11 = 195,
        ApmCustomerCreationCanUpdateAndCreateCodelist12 = 196,
    }
}
