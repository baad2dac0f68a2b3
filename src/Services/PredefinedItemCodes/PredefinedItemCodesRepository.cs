/*
 * Builds four fixed groups of predefined marking codes once, at construction, plus an index that
 * maps each base64 code string to its entry. Online entries read their canned response from an
 * embedded JSON resource named after the id, while typed error entries carry no response at all.
 * SearchPredefined answers lookups only from the index, so every group must be filled before the
 * index is built, and the constructor does the steps in that order. A resource that cannot be
 * loaded or parsed fails the whole constructor, so a bad resource stops the instance from being
 * created.
 */
using App.Controllers.Api;
using App.Utils;

namespace App.Services.PredefinedItemCodes;

/// <summary>
/// Nothing is deferred: creating an instance reads and parses the JSON resource of every Online
/// entry, so resource problems show up when the instance is built, not when a code is searched.
/// </summary>
public class PredefinedItemCodesRepository
{
    /// <summary>
    /// Keyed by the exact base64 text; filled from all four groups after duplicates are dropped,
    /// keeping the first entry in the order Common, Pharma, LightIndustry, Errors.
    /// </summary>
    private readonly IReadOnlyDictionary<string, PredefinedItemCode> _itemCodes;

    /// <summary>
    /// The group properties are assigned only in the constructor, and their private setters keep
    /// code outside this class from replacing them.
    /// </summary>
    public PredefinedItemCodeGroup Common { get; private set; }
    public PredefinedItemCodeGroup Pharma { get; private set; }
    public PredefinedItemCodeGroup LightIndustry { get; private set; }
    public PredefinedItemCodeGroup Errors { get; private set; }


    /// <summary>
    /// Ids shape the resource names, so entry 5 reads 5.json and reports image 5.png. Ids need not
    /// follow list order: id 27 sits between 21 and 22, and because names come from the id its
    /// position changes nothing.
    /// </summary>
    public PredefinedItemCodesRepository()
    {
        // Most entries here use the Online overload. Only id 21 passes OnlineEmergency, so it
        // reads no JSON and its GetJson output is the serialized emergency error response.
        Common = new PredefinedItemCodeGroup("Марки общего назначения",
        [
            Load(1, "5.1.Запрет продажи товара при отсутствии в информационной системе мониторинга сведений о его нанесении",
                "MDEwNDY3MDU0MDE3NjA5OTIxNSdXOVVtHTkzZEdWeg=="),

            Load(2, "5.2.Запрет продажи товара при отсутствии в информационной системе мониторинга сведений о его вводе в оборот",
                "MDEwNDY3MDU0MDE3NjA5OTIxNUxuT2p2HTkzZEdWeg=="),

            Load(3, "5.3.Успешная продажа табачной продукции (цена до 100 руб. за пачку для прохождения на МГМ)",
                "MDEwNDYyOTMwODg3NzA0NDIxRHprY1l0Mh04MDA1MDkwMDAwHTkzZEdWeg=="),

            Load(4, "5.4.Успешная продажа табачной продукции (цена более 135 руб. за пачку для соблюдения законодательства РФ)",
                "MDEwNDYyOTMwODg3NzA0NDIxRHprY1dxUx04MDA1MTc3MDAwHTkzZEdWeg=="),

            Load(5, "5.5.Запрет продажи товара, который на момент проверки выведен из оборота",
                "MDEwNDY3MDU0MDE3NjA5OTIxNU5OKmNNHTkzZEdWeg=="),

            Load(6, "5.6.Запрет продажи товара, заблокированного или приостановленного для реализации по решению органов власти",
                "MDEwNDYwMjIyMDAwNjU0OTIxNW9wRmNtSx05M2RHVno="),

            Load(7, "5.7.Продажа товара с истекшим сроком годности",
                "MDEwNDY3MDU0MDE3NjA5OTIxNTxwR0t5HTkzZEdWeg=="),

            Load(8, "5.8.Успешная продажа блока сигарет (папирос) по максимальной розничной цене (цена до 100 руб. за пачку для прохождения на МГМ)",
                "MDEwNDYxMDEzNjI4MDU3MTIxJTc5OERNJR04MDA1MDkwMDAwHTkzZEdWeg=="),

            Load(9, "5.9. Успешная продажа блока сигарет (папирос) по максимальной розничной цене (цена более 135 руб. за пачку для соблюдения законодательства РФ)",
                "MDEwNDYxMDEzNjI4MDU3MTIxJTAwOGlWax04MDA1MTgwMDAwHTkzZEdWeg=="),

            Load(10, "5.10.Продажа пачки сигарет (папирос) по максимальной розничной цене (цена до 100 руб. за пачку для прохождения на МГМ)",
                "MDQ2MDE2NTMwMzU4MjlIO2RWKWJGQUJWVWRHVno="),

            Load(11, "5.11.Продажа пачки сигарет (папирос) по максимальной розничной цене (цена более 135 руб. за пачку для соблюдения законодательства РФ)",
                "MDQ2MDE2NTMwMzU4MjlIO2RWKWJGQUNWVWRHVno="),

            Load(12, "5.12.Продажа товара, сведения о маркировке средствами идентификации которого отсутствуют в информационной системе мониторинга",
                "MDQ2MDE2NTMwMzU4MjlIO3ZFKWJGQUJCVWRHVno="),

            Load(13, "5.13.Распознание кода маркировки, содержащегося в средстве идентификации, нанесенном на упаковку товара в виде двумерного штрихового кода в формате Data Matrix",
                "MDEwNDYwNzAxMDM1MDI0NjIxNURzPkpSak5FIWpaIR05M2RHVno="),

            Load(14, "5.14.Запрет продажи товара с некорректным кодом проверки",
                "MDEwNDY3MDU0MDE3NjA5OTIxNTxwR0t5HTkzREdWeg=="),

            Load(15, "5.15.Запрет продажи дублей кодов маркировки",
                "MDEwNDYwNzAxMDM1MDI0NjIxNWtSZEctMyU0KE1tTh05M2RHVno="),

            Load(16, "5.16.Запрет повторной продажи",
                "MDEwNDYwNzAxMDM1MDI0NjIxNURzPkpSak5FIWpaIR05M2RHVno="),

            Load(17, "5.17.Продажа товара в режиме офлайн, отсутствующего в черном списке локального модуля",
                "MDEwNDYwNzAxMDM1MDI0NjIxNWtSZEctMSUyKFVtVh05M2RHVno="),

            Load(18, "5.18.Продажа товара в режиме проверки офлайн, отсутствующего в черном списке ЛМ ЧЗ (ответ от ГИС МТ 5 секунд)",
                "MDEwNDYwNzAxMDM1MDI0NjIxNWtSZEctMSVXKFVtbh05M2RHVno="),

            Load(19, "5.19.Запрет продажи товара в режиме проверки офлайн, присутствующего в черном списке ЛМ ЧЗ",
                "MDEwNDYwMjIyMDAwNjU0OTIxNW9wUmNtUh05M2RHVno="),

            Load(20, "5.20.Запрет продажи товара в режиме проверки офлайн, присутствующего в черном списке ЛМ ЧЗ (ответ от ГИС МТ 5 секунд)",
                "MDEwNDYwNzAxMDM1MDI0NjIxNWtSZEctWCVXKFJuYh05M2RHVno="),

            Load(21, "5.21.Сканирование кода маркировки, который возвращает 203-ошибку и переводит ТС ПИоТ в аварийный режим", 
                "MDEwNDY3MDU0MDE3NjA5OTIxNUxwR0t5HTkzZEdWeg==", PredefinedItemCodeType.OnlineEmergency),

            Load(27, "5.22 Продажа товара в поставарийном режиме",
                "MDEwNDY4MDc0ODU5MDE4NDIxNW1xdV9lHTkzZEdWeg=="),

            Load(22, "5.23 Запрет продажи товара, когда РД признан прекращенным или недействительным по решению государственного органа контроля (надзора) за соблюдением требований технических регламентов",
                "MDEwNDY3MDAxOTAzNDI4ODIxNTFhaiJLPlgrbUZjUB05M2RHVno="),

            Load(23, "5.24 Запрет продажи товара при аннулированном ВСД",
                "MDEwODYwNzQwNTQwMTg5NDIxNWNDM080HTkzZEdWeg=="),

            Load(24, "5.25 Запрет продажи пачки сигарет (папирос) по минимальной розничной цене",
                "MDQ2MDE2NTMwMzU4MjlIO2RWKWJGQURJOGRHVno="),

            Load(25, "5.26 Запрет продажи блока сигарет (папирос) по минимальной розничной цене",
                "MDEwNDYxMDEzNjI4MDU3MTIxLzc5OERNJR04MDA1MTk5MDAwHTkzZEdWeg=="),

            Load(26, "5.27 Запрет продажи НСП по минимальной розничной цене",
                "MDA4NDAxNDc1MDU3MTJaejtablJiQUFBQWRHVno="),
        ]);


        // Pharma entries run from 101 to 116, with 115 as the emergency entry. Some strings repeat
        // earlier ones: 110 equals 16 and 111 equals 17, so in the index those Pharma entries are
        // shadowed by the Common ones. They still appear in this group's list.
        Pharma = new PredefinedItemCodeGroup("Марки лекарственных препаратов",
        [
            Load(101, "5.1 Запрет продажи товара при отсутствии в информационной системе мониторинга сведений о его нанесении",
                "MDEwNDYwMTkwNzAwMjgwNTIxNXVOY1owRVJLSDJzMR05MUYwMTMdOTJlSWJUMGhOQS92d1dZQUNCZXl4NlYybDdCYjkxQW9ZcUQ4SHpCY0d1MFFjPQ=="),

            Load(102, "5.2.Запрет продажи товара при отсутствии в информационной системе мониторинга сведений о его вводе в оборот",
                "MDEwNDYwMTkwNzAwMjgwNTIxNXhyQUFKSTRlZVNwZx05MUYwMTMdOTI3aGY5ZWltbi8wV0xVNGU2cmlSNm9IT1RlV282WUpGQitwWXNBK0phZXNZPQ=="),

            Load(103, "5.3.Запрет продажи товара, который на момент проверки выведен из оборота",
                "MDEwNDYwMTkwNzAwMjgwNTIxNTZ4SUMzMVlueFRtRR05MUYwMTMdOTJSenMvV3luak9BNml5cHRzNm5NRC9GK1BScjFBSTVtbm9PRUtIdTE5U2c0PQ=="),

            Load(104, "5.4.Запрет продажи товара, заблокированного или приостановленного для реализации по решению органов власти",
                "MDEwNDYwMTkwNzAwMjgwNTIxNWtCdVhCem9ReFFCRh05MUYwMTMdOTJQamYxVUdmTmxGVk5GWDJSSXlsbndycUNVSlRxWVZtQXFPRkxwWFNsMUxrPQ=="),

            Load(105, "5.5.Продажа товара с истекшим сроком годности",
                "MDEwNDYwMTkwNzAwMjgwNTIxNW12Z0k0WXVtUkVwch05MUYwMTMdOTJ2WXU5L3pnMXB0d3VGQ0xaeDNyVUpKNXhHNHVYVGt2dllndkIrYkczQlVFPQ=="),
            
            Load(106, "5.6. Продажа товара, сведения о маркировке средствами идентификации которого отсутствуют в информационной системе мониторинга",
                "MDEwNDYwMTkwNzAwMjgwNTIxNVVpNHoyZmlPNWVDUh05MUYwMTMdOTJSU1piemNXWDZDV08wenJlMDR6VHNJV01nam00ZHpma1hYaFNXMVhRNkFBPQ=="),

            Load(107, "5.7. Распознавание DataMatrix без EAN-кода",
                "MDEwNDYwMTkwNzAwMjgwNTIxNUR0RDJReUlCSjVrYR05MUYwMTMdOTJnajR4alVwdzlCZHVLUXZhT3pNYmFyeGhkVFRqWmp1cFR0RkFZOTl0WmhVPQ=="),

            Load(108, "5.8. Запрет продажи товара с некорректным кодом проверки",
                "MDEwNDYwMTkwNzAwMjgwNTIxNVFCRzJmTERLb1o3VB05MUYwMTMdOTJIWUQxV1MyWkNmWUd3dFFTcWdvSFV2LytuZnJjendPeUxpYmJUcTdhT044PQ=="),

            Load(109, "5.9. Запрет продажи дублей кодов маркировки",
                "MDEwNDYwMTkwNzAwMjgwNTIxNUR0RDJReUlCSjVrYR05MUYwMTMdOTJnajR4alVwdzlCZHVLUXZhT3pNYmFyeGhkVFRqWmp1cFR0RkFZOTl0WmhVPQ=="),

            Load(110, "5.10. Запрет повторной продажи",
                "MDEwNDYwNzAxMDM1MDI0NjIxNURzPkpSak5FIWpaIR05M2RHVno="),

            Load(111, "5.11. Продажа товара в режиме офлайн, отсутствующего в черном списке локального модуля",
                "MDEwNDYwNzAxMDM1MDI0NjIxNWtSZEctMSUyKFVtVh05M2RHVno="),

            Load(112, "5.12.Продажа товара в режиме проверки офлайн,отсутствующего в черном списке ЛМ ЧЗ", 
                "MDEwNDYwNzAxMDM1MDI0NjIxNWtSZEctMSVXKFVtbh05M2RHVno="),

            Load(113, "5.13.Запрет продажи товара в режиме проверки офлайн,присутствующего в черном списке ЛМ ЧЗ", 
                "MDEwNDYwNzAxMDM1MDI0NjIxNWtSZEctMSVXKHZacx05M2RHVnoK"),

            Load(114, "5.14. Запрет продажи товара в режиме проверки офлайн,присутствующего в черном списке ЛМ ЧЗ (ответ от ГИС МТ 5 секунд)", 
                "MDEwNDYwNzAxMDM1MDI0NjIxNWtSZEctWCVXKFJuYh05M2RHVno="),

            Load(115, "5.15. Сканирование кода маркировки, который возвращает 203-ошибку и переводит ТС ПИоТ в аварийный режим.",
                "MDEwNDYwMTkwNzAwMjgwNTIxNXdKblVXeXFFRUczeB05MUYwMTMdOTJFUFBjSTNhSGY0K1hUeURhMVVSZWptRmxxRU93d1RsUjlnZG5kU25FZHdrPQ==", PredefinedItemCodeType.OnlineEmergency),

            Load(116, "5.16 Продажа товара в поставарийном режиме",
                "MDEwNDYzMDE1NzgxMDExMzIxNVdLQVRWR0ZXTlBHMx05MUZGRDAdOTJkR1Z6ZEdmQUZCY2NheElpc3p2THN1cW1LeVowdzhFcW1IZStGNzA1YkFvPQ=="),
        ]);

        // Light industry entries run from 201 to 215, with 214 as the emergency entry. 206, 208
        // and 209 share one string, so a search for it returns 206.
        LightIndustry = new PredefinedItemCodeGroup("Марки товаров легкой промышленности",
        [
            Load(201, "5.1. Запрет продажи товара при отсутствии в информационной системе мониторинга сведений о его нанесении",
                "MDEwNDYwNzgwOTU5NjIzNzIxNW9NaCxyemJXSXRYRh05MUZGRDAdOTJkR1Z6ZElxcUdkVmRzRXJpQXNXM1pXZXQ4QTVrZWVxcEcyNkkwdDhSRE5rPQ=="),

            Load(202, "5.2. Запрет продажи товара при отсутствии в информационной системе мониторинга сведений о его вводе в оборот",
                "MDEwNDYwNzgwOTU5NjIzNzIxNVh4LFRlPk82OTNGdx05MUZGRDAdOTJkR1Z6ZER6ZjROTlZtYlF3NWQxYW5UN1FKNGVNQjE1M2xkN0RHOFl5WnBFPQ=="),

            Load(203, "5.3. Запрет продажи товара, который на момент проверки выведен из оборота",
                "MDEwNDYwNzgwOTU5NjIzNzIxNXZYWGg8RWsoO1FzRh05MUZGRDAdOTJkR1Z6ZERleXdHTEF6VkhJaWQza3V5TXloUjBHMlMvKzdFVGVQdG15a1pvPQ=="),

            Load(204, "5.4. Запрет продажи товара, заблокированного или приостановленного для реализации по решению органов власти",
                "MDEwNDYwNzgwOTU5NjIzNzIxNVEpSi9CJ2NQMylILh05MUZGRDAdOTJkR1Z6ZEo0aE1ZYlgzaHF5NXcva3FyVnBxU1ZraEoxeENvRklPaTZrUUtZPQ=="),

            Load(205, "5.5. Продажа товара, сведения о маркировке средствами идентификации которого отсутствуют в информационной системе мониторинга", 
                "MDEwNDYwNzgwOTU5NjIzNzIxNW8zM0tGbVhzPiVPRh05MUZGRDAdOTJkR1Z6ZEwwWkoxa0VreEN0SVRGYU16VjFPWW1jTlhaQm5tTFNlOG9kM2FJPQ=="),

            Load(206, "5.6. Распознавание DataMatrix без EAN-кода(Запрет дублей)",
                "MDEwNDYwNzgwOTU5NjIzNzIxNTwoTyFtRUMqakliMx05MUZGRDAdOTJkR1Z6ZER5dnRxdWlXUEV3cStiaGVmNjd5Qm11K3BpQTI4em9PZHBXYkNZPQ=="),

            Load(207, "5.7. Запрет продажи товара с некорректным кодом проверки",
                "MDEwNDYwNzgwOTU5NjIzNzIxNWd1S0pLZEk9ISlGJh05MUZGRDAdOTJkR1Z6ZEExWTNLWUZZNGpPNzFKK0toYVEwVEh2UmVzVlVHQ3pVSzd0YVYwPQ=="),

            Load(208, "5.8. Запрет продажи дублей кодов маркировки",
                "MDEwNDYwNzgwOTU5NjIzNzIxNTwoTyFtRUMqakliMx05MUZGRDAdOTJkR1Z6ZER5dnRxdWlXUEV3cStiaGVmNjd5Qm11K3BpQTI4em9PZHBXYkNZPQ=="),

            Load(209, "5.9. Запрет повторной продажи",
                "MDEwNDYwNzgwOTU5NjIzNzIxNTwoTyFtRUMqakliMx05MUZGRDAdOTJkR1Z6ZER5dnRxdWlXUEV3cStiaGVmNjd5Qm11K3BpQTI4em9PZHBXYkNZPQ=="),

            Load(210, "5.10. Продажа товара в режиме офлайн, отсутствующего в черном списке локального модуля",
                "MDEwNDYwNzgwOTU5NjIzNzIxNTwoTyFtRUMqajRMTR05MUZGRDAdOTJkR1Z6ZER5dnRxdWlXUEV3cStiaGVmNjd5Qm11K3BpQTI4em9PZHBXYkNZPQ=="),

            Load(211, "5.11. Продажа товара в режиме проверки офлайн,отсутствующего в черном списке ЛМ ЧЗ (ответ от ГИС МТ 5 секунд)", 
                "MDEwNDYwNzgwOTU5NjIzNzIxNWcldVBJd3ErNVJYUR05MUZGRDAdOTJkR1Z6ZEtRa3gydEh5N3pEV1FSUHpOVGR5WWU3ZlJ3WElMTS80TzZaenBnPQ=="),

            Load(212, "5.12. Запрет продажи товара в режиме проверки офлайн,присутствующего в черном списке ЛМ ЧЗ",
                "MDEwNDYwNzgwOTU5NjIzNzIxNWcldURPaW8rNVJYUR05MUZGRDAdOTJkR1Z6ZEtRa3gydEh5N3pEV1FSUHpOVGR5WWU3ZlJ3WElMTS80TzZaenBnPQ=="),

            Load(213, "5.13. Запрет продажи товара в режиме проверки офлайн,присутствующего в черном списке ЛМ ЧЗ (ответ от ГИС МТ 5 секунд)", 
                "MDEwNDYwNzgwOTU5NjIzNzIxNWcldURPaW8rNVJMTR05MUZGRDAdOTJkR1Z6ZEtRa3gydEh5N3pEV1FSUHpOVGR5WWU3ZlJ3WElMTS80TzZaenBnPQ=="),

            Load(214, "5.14. Сканирование кода маркировки, который возвращает 203-ошибку и переводит ТС ПИоТ в аварийный режим.",
                "MDEwNDYwNzgwOTU5NjIzNzIxNWNocFZLdk1PRkl0TB05MUZGRDAdOTJkR1Z6ZEZ4dS9MOTYwTVc2SU5rbzhMWjBMbk1mQldwTmo0SHh1VlNSaDRZPQ==", PredefinedItemCodeType.OnlineEmergency),

            Load(215, "5.15 Продажа товара в поставарийном режиме",
                "MDEwNDgxNTcxOTA2OTU0NzIxNWYsYU5vU0FrRTVrah05MUZGRDAdOTJkR1Z6ZENOZjB3eDZwTFJvNTVoOHdRMjVuYVZqY2d6djZudTZ1YWVBVzl3PQ==")
        ]);

        
        // This group uses only the typed overload. 906 makes GetJson return the serialized
        // unavailable error, and 907 returns an empty body. Neither reads a JSON resource.
        Errors = new PredefinedItemCodeGroup("Специальные марки для тестирования ошибок",
        [
            Load(906, "ТС ПИоТ не удалось получить ответ от ГИС МТ или ЛМ ЧЗ", 
                "MDEwNDgxMzQ0NTAwMzI5MzIxNVRtaVYsZ1x1MDAxZDkzZEdWeg==", PredefinedItemCodeType.PiotUnavailable),

            Load(907, "Имитация отсутствия ответа от ТС ПИоТ",
                "MDEwNDY3MDU0MDE3NjA5OTIxNU1wR0t5HTkzZEdWeg==", PredefinedItemCodeType.Timeout),
        ]);


        // Without DistinctBy, ToDictionary would throw on the first repeated key. DistinctBy keeps
        // the earliest occurrence in the array order given here. For example, ids 13, 16 and 110
        // share one string, so the index maps it to entry 13. This step reads the group
        // properties, so it has to run after all four are assigned.
        _itemCodes = new[] { Common, Pharma, LightIndustry, Errors }
            .SelectMany(g => g.Code)
            .DistinctBy(x => x.CodeBase64)
            .ToDictionary(x => x.CodeBase64, x => x);
    }
    
    /// <summary>
    /// For an Online entry both the image name and the canned response come from the id. The JSON
    /// is read at this point, so every call touches a resource.
    /// </summary>
    private PredefinedItemCode Load(int id, string name, string codeBase64)
    {
        return new PredefinedItemCode(id, PredefinedItemCodeType.Online, name, codeBase64, $"{id}.png", LoadFromFile($"{id}.json"));
    }

    /// <summary>
    /// Response stays null here, so Cis and Gtin are null and GetJson depends only on the type.
    /// Passing Online to this overload would give an entry whose GetJson returns an empty string.
    /// </summary>
    private PredefinedItemCode Load(int id, string name, string codeBase64, PredefinedItemCodeType type)
    {
        return new PredefinedItemCode(id, type, name, codeBase64, $"{id}.png", null);
    }

    /// <summary>
    /// Looks the resource up by file name through ResourceHelper, using this instance's type, and
    /// deserializes the result as a CodesResponse.
    /// </summary>
    private CodesResponse LoadFromFile(string fileName)
    {
        // The try covers both the lookup and the parsing, so a failure in either step gets the
        // file name attached.
        try
        {
            return AppJsonSerializer.JsonDeserialize<CodesResponse>(ResourceHelper.GetResource(GetType(), fileName));
        }
        catch (Exception e)
        {
            // Whatever the lookup or deserialization throws is rewrapped with the file name in the
            // message and the original as the inner exception, which aborts the constructor.
            throw new ApplicationException("Ошибка загрузки json " + fileName, e);
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive because the dictionary uses the default string
    /// comparer. A code that differs only in letter case or padding is not found, and null is
    /// returned. A null argument makes TryGetValue throw.
    /// </summary>
    public PredefinedItemCode? SearchPredefined(string codeBase64)
    {
        // The entry returned is the same object held in its group's list, not a copy.
        return _itemCodes.TryGetValue(codeBase64, out var result) ? result : null;
    }
}
