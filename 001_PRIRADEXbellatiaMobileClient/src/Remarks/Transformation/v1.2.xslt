<?xml version="1.0" encoding="utf-8"?>
<!-- Takes a remarks file of the version before to 1.2.0.2: the document is copied as it is, the root gets
     this version, the count service address goes through the helper and a missing line-break
     indicator gets its default value. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns:helper="urn:priradex.bellatia.mobileclient.helper" exclude-result-prefixes="helper">

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()" />
    </xsl:copy>
  </xsl:template>

  <xsl:template match="/*">
    <xsl:copy>
      <xsl:apply-templates select="@*" />
      <xsl:attribute name="version">1.2.0.2</xsl:attribute>
      <xsl:apply-templates select="node()" />
    </xsl:copy>
  </xsl:template>

  <xsl:template match="settings/countServiceUrl">
    <xsl:copy>
      <xsl:apply-templates select="@*" />
      <xsl:value-of select="helper:UpdateCountServiceUrl(string(.))" />
    </xsl:copy>
  </xsl:template>

  <xsl:template match="settings[not(lineBreakIndicator)]">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()" />
      <lineBreakIndicator><xsl:value-of select="helper:UpdateLineBreakIndicatorDefaultValue()" /></lineBreakIndicator>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
