# Writes figures.xlsx, the small workbook the Word designer's "Link to Workbook" example opens:
# one sheet "Sales" with a table of regions and years, and named ranges over it (the whole table,
# one column, and single cells). The cells hold plain values, as Excel keeps them after
# calculation. Run: python3 make-figures.py
import zipfile

ROWS = [
    ["Region", "2024", "2025"],
    ["North", 100, 120],
    ["South", 80, 95],
    ["Total", 180, 215],
]
NAMES = {
    "SalesTable": "Sales!$A$1:$C$4",
    "Sales2025": "Sales!$C$2:$C$4",
    "TotalSales2025": "Sales!$C$4",
    "TotalSales2024": "Sales!$B$4",
}


def cell(reference, value):
    if isinstance(value, str):
        return '<c r="%s" t="inlineStr"><is><t>%s</t></is></c>' % (reference, value)
    return '<c r="%s"><v>%s</v></c>' % (reference, value)


rows = "".join(
    '<row r="%d">%s</row>' % (r + 1, "".join(cell("ABC"[c] + str(r + 1), v) for c, v in enumerate(row)))
    for r, row in enumerate(ROWS))
names = "".join('<definedName name="%s">%s</definedName>' % item for item in sorted(NAMES.items()))
MAIN = "http://schemas.openxmlformats.org/spreadsheetml/2006/main"
REL = "http://schemas.openxmlformats.org/officeDocument/2006/relationships"
PARTS = {
    "[Content_Types].xml":
        '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
        '<Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types">'
        '<Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/>'
        '<Default Extension="xml" ContentType="application/xml"/>'
        '<Override PartName="/xl/workbook.xml" ContentType="application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml"/>'
        '<Override PartName="/xl/worksheets/sheet1.xml" ContentType="application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml"/>'
        '</Types>',
    "_rels/.rels":
        '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
        '<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships">'
        '<Relationship Id="rId1" Type="%s/officeDocument" Target="xl/workbook.xml"/></Relationships>' % REL,
    "xl/_rels/workbook.xml.rels":
        '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
        '<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships">'
        '<Relationship Id="rId1" Type="%s/worksheet" Target="worksheets/sheet1.xml"/></Relationships>' % REL,
    "xl/workbook.xml":
        '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
        '<workbook xmlns="%s" xmlns:r="%s"><sheets><sheet name="Sales" sheetId="1" r:id="rId1"/></sheets>'
        '<definedNames>%s</definedNames></workbook>' % (MAIN, REL, names),
    "xl/worksheets/sheet1.xml":
        '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
        '<worksheet xmlns="%s"><sheetData>%s</sheetData></worksheet>' % (MAIN, rows),
}

with zipfile.ZipFile("figures.xlsx", "w", zipfile.ZIP_DEFLATED) as package:
    for name, text in PARTS.items():
        # A fixed date keeps the file the same from run to run.
        info = zipfile.ZipInfo(name, (2026, 1, 1, 0, 0, 0))
        info.compress_type = zipfile.ZIP_DEFLATED
        package.writestr(info, text)
