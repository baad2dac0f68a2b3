/*
 * Lists product groups as an enum with explicit integer values, each labelled with a Russian
 * display name through the Display attribute. Code that reads the attribute can show the label,
 * while code that stores or compares the group uses the number. The values are not contiguous,
 * with gaps such as 7, 11 and 18. Because every member sets its value explicitly, reordering
 * members changes nothing, but editing a number changes what that member converts to and from.
 */
using System.ComponentModel.DataAnnotations;

namespace App.Controllers.BarcodeGroups;

public enum BarcodeGroupCode
{
        [Display(Name = "Предметы одежды, бельё постельное, столовое, туалетное и кухонное")]
        Lp = 1,

        [Display(Name = "Обувные товары")] 
        Shoes = 2,

        [Display(Name = "Табачная продукция")]
        Tobacco = 3,

        [Display(Name = "Духи и туалетная вода")]
        Perfumery = 4,

        [Display(Name = "Шины и покрышки пневматические резиновые новые")] 
        Tires = 5,

        [Display(Name = "Фотокамеры (кроме кинокамер), фотовспышки и лампы-вспышки")]
        Electronics = 6,

        [Display(Name = "Молочная продукция")]
        Milk = 8,

        [Display(Name = "Велосипеды и велосипедные рамы")] 
        Bicycle = 9,

        /// <summary>
        /// The label here names medical devices in general, which is broader than the member name.
        /// </summary>
        [Display(Name = "Медицинские изделия")] 
        Wheelchairs = 10,

        [Display(Name = "Альтернативная табачная продукция")] 
        Otp = 12,

        [Display(Name = "Упакованная вода")] 
        Water = 13,

        [Display(Name = "Товары из натурального меха")] 
        Furs = 14,

        [Display(Name = "Пиво, напитки, изготавливаемые на основе пива, слабоалкогольные напитки")]
        Beer = 15,

        [Display(Name = "Никотинсодержащая продукция")]
        Ncp = 16,

        [Display(Name = "Биологически активные добавки к пище (в т.ч. спортивное питание)")]
        Bio = 17,

        [Display(Name = "Антисептики и дезинфицирующие средства")]
        Antiseptic = 19,

        [Display(Name = "Корма для животных")]
        Petfood = 20,

        [Display(Name = "Морепродукты")]
        Seafood = 21,

        [Display(Name = "Безалкогольное пиво")]
        Nabeer = 22,

        [Display(Name = "Соковая продукция и безалкогольные напитки")]
        Softdrinks = 23,

        [Display(Name = "Ветеринарные препараты")]
        Vetpharma = 26,

        [Display(Name = "Игры и игрушки для детей")]
        Toys = 27,

        [Display(Name = "Радиоэлектронная продукция")]
        Radio = 28,

        [Display(Name = "Консервированная продукция")]
        Conserve = 32,

        [Display(Name = "Растительные масла")] 
        Vegetableoil = 33,

        [Display(Name = "Косметика, бытовая химия и товары личной гигиены")]
        Chemistry = 35,

        [Display(Name = "Бакалейная продукция")]
        Grocery = 37,

        [Display(Name = "Строительные материалы")]
        Construction = 39,

        [Display(Name = "Моторные масла")]
        Autofluids = 43,

        [Display(Name = "Сладости и кондитерские изделия")]
        Sweets = 45,
}
