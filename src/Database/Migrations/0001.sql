CREATE TABLE barcode_groups
(
    id       INTEGER PRIMARY KEY AUTOINCREMENT,
    group_id INTEGER NOT NULL,
    gtin     TEXT    NOT NULL
);
