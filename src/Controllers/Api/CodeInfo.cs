namespace App.Controllers.Api;

#pragma warning disable CA1707

/// <summary>
/// Per-code result. Field names match the JSON sent to clients, so renaming them changes the API.
/// </summary>
public class CodeInfo
{
    public required string cis { get; set; } // КИ (если пришёл QR, то будет длинный код, если DataMatrix – короткий), тот же, что был отправлен в Запросе.
    public required bool found { get; set; } // Был ли код найден либо в локальной БД маркиров. товаров, либо проверен путём обращения в ГИС МТ: true / false.
    public required bool valid { get; set; } // Валидность кода маркировки с точки зрения проверки контрольного ключа и контрольного числа: true / false
    public string? printView { get; set; } // Печатное представление (как оно выглядит на упаковке товара - чёрточки и GS-разделители)
    public string? gtin { get; set; } // 	Извлечённый из кода маркировки GTIN.
    /// <summary>
    /// Empty rather than null when the barcode is not in the group table or the table is off.
    /// </summary>
    public IReadOnlyList<int>? groupIds { get; set; } // 	Извлечённый из кода маркировки GTIN преобразованный в числовые идентификаторы групп. Если кода нет в групповой таблице или она выключена - придёт пустой массив. Идентификаторы возвращаются в том же порядке, в котором они присутствуют в таблице.

    public required bool verified { get; set; } // Была  или нет осуществлена проверка КИ путём обращения в ГИС МТ с использованием описанных в документации параметров: true / false.
    public required bool realizable { get; set; } // Введён ли данный код в оборот и не выбыл ли данный код из оборота (может ли он быть реализуемым): true / false.
    public required bool utilised { get; set; } // 	Не находится ли данный код в статусе "утилизирован" (т.е. остался ли он реализуемым (true) или уже был снят с реализации (false))

    public string? expireDate { get; set; } // Срок годности (YYYY-MM-DD). Может не вернуться, если не являлся обязательным.
    public Dictionary<string, DateTimeOffset>? variableExpirations { get; set; } // Срок годности из кода для всех переменных сроков

    public string? productionDate { get; set; } // Дата производства (YYYY-MM-DD). Может не вернуться, если не являлся обязательным.
    public decimal? productWeight { get; set; } // Вес товара. Может не вернуться, если не являлся обязательным.

    public string? prVetDocument { get; set; } // Чек об оплате ВСД (для AI 91 XML_OSV), в base64
    public bool? isOwner { get; set; } // Является ли проверяющий собственником кода (в ГИС МТ): true / false
    public bool? isBlocked { get; set; } // Заблокирован ли код маркировки (в ГИС МТ): true / false
    public IReadOnlyList<string>? ogvs { get; set; } // ID проверок ОГВ (Всероссийский классификатор видов государственного контроля (надзора), муниципального контроля ОК 019-2021 (КДЕС ред. 2))
    public decimal? mrp { get; set; } // Рекомендованная розничная цена, руб.
    public decimal? smp { get; set; } // Суммарная максимальная розничная цена, руб.
    public string? message { get; set; } // Для всех кодов выхода больше 100. Состав и формат не регламентируется. Текст будет переведён на русский язык. Предназначен для вывода пользователю с целью информирования о причинах ошибки. Для выхода 102, 103 будет выглядеть следующим образом. Обязательно присутствует для code больше 100 для v1 и v2.
    public int? errorCode { get; set; } // Код (состав и формат не регламентируется) для вывода пользователю с целью информирования о причинах ошибки.  Обязательно присутствует для code больше 100 для v2 и v3
    public bool? isTracking { get; set; } // Расчет по такому коду требуется передавать в отраслевой ИС.
    public bool? sold { get; set; } // КИ со статусом "В обороте", при этом уже переведен владельцем в статус "Продан", т.е. выбыл из оборота ранее.
    /// <summary>
    /// Stored as decimal although only the values 100, 1 and 0 are listed.
    /// </summary>
    public decimal? eliminationState { get; set; } // Статус выбытия: 100 - выбыл, 1 - выводится из оборота, 0 - в обороте
    public bool? grayZone { get; set; } // КИ из обиходной сферы (признак наличия агрегата в Канале 22 Парка типов согласно Решению ЕЭК 211)
    public int? innerUnitCount { get; set; } // Количество потребительских упаковок во вторичной упаковке (для модели 2)
    public int? soldUnitCount { get; set; } // Количество потребительских упаковок во вторичной упаковке, выведенных из оборота (для модели 2)
    public string? packageType { get; set; } // Тип упаковки (для модели 2)
    public string? parent { get; set; } // Код агрегации из которого выводился ШК
    public string? producerInn { get; set; } // ИНН производителя. Обязательно только для лёгкой промышленности.
    public string? productionSerialNumber { get; set; } // Серийный номер товара, который формирует производитель (может заполняться только при выводе из оборота). Обязательно только для лёгкой промышленности.
    public string? productionBatchNumber { get; set; } // Номер партии товара, проставленный производителем. Обязательно только для лёгкой промышленности.
    public string? factorySerialNumber { get; set; } // Заводской серийный номер. Обязательно только для лёгкой промышленности.
    /// <summary>
    /// Sent only in v1 and v2 responses.
    /// </summary>
    public int? packageQuantity { get; set; } // Количество единиц продукции в потребительской упаковке: 1 (до 20 единиц), 2 (до 200 единиц), 3 Американка (до 20 единиц), 4 Американка (до 200 единиц), 5 (до 50 единиц). Обязательно только для лёгкой промышленности. Только для v1 и v2.
}
