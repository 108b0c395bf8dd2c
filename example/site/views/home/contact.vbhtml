@Code
    Dim phones = {"555-0100", "555-0101"}
End Code
<ul>
    <li>@phones(0)</li>
    <li>@phones(1)</li>
</ul>
