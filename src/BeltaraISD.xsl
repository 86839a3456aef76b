<?xml version="1.0" encoding="UTF-8"?>
<!-- A plain HTML view of the installed-software database (ISD.xml). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="UTF-8"/>

  <xsl:template match="/ZalrotorInstalledSoftwareDatabase">
    <html>
      <head><title>Installed Software Database</title></head>
      <body>
        <h1>Installed Software Database</h1>
        <xsl:apply-templates select="WORKPRODUCT"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="WORKPRODUCT">
    <h2><xsl:value-of select="NAME"/></h2>
    <p>Type: <xsl:value-of select="TYPE"/>, version: <xsl:value-of select="VERSION"/></p>
    <xsl:if test="FEATURES/*">
      <table border="1">
        <tr><th>Feature</th><th>Value</th></tr>
        <xsl:for-each select="FEATURES/*">
          <tr><td><xsl:value-of select="name()"/></td><td><xsl:value-of select="."/></td></tr>
        </xsl:for-each>
      </table>
    </xsl:if>
    <xsl:for-each select="COMPONENT">
      <h3><xsl:value-of select="NAME"/> (version <xsl:value-of select="VERSION"/>)</h3>
      <xsl:if test="OPTION">
        <table border="1">
          <tr><th>Application</th><th>Nomenclature</th><th>Name</th></tr>
          <xsl:for-each select="OPTION">
            <tr>
              <td><xsl:value-of select="APPNUMBER"/></td>
              <td><xsl:value-of select="NOMENCLATURE"/></td>
              <td><xsl:value-of select="NAME"/></td>
            </tr>
          </xsl:for-each>
        </table>
      </xsl:if>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
